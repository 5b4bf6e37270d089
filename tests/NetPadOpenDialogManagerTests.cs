/*
 * Checks that the editor singleton sends the board's local address on each show and selects the
 * title only when the second argument is true, then that its save command sends the same board
 * instance with the edited heading and passes it to the callback as updated.
 */
using DalviTra;
using DalviTra.CefSharpWeb;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace NetPad.Tests
{
    /// <summary>
    /// The board editor, as the right menu's 编辑 opens it.
    /// </summary>
    public class NetPadOpenDialogManagerTests : NetPadTestBase
    {
        [Fact]
        public void Edit_ShowsTheBoardsAddress_SelectsTheTitle_AndSaveHandsOnTheBoardAndCallsBackUpdated()
        {
            List<object> shown = Listen(NetPadEvents.ShowNormal);
            List<object> selected = Listen(NetPadEvents.SelectTitle);
            List<object> saved = Listen(NetPadEvents.CallWebSave);
            NetPadExtStyle board = new NetPadExtStyle { id = 5, heading = "有理数的大小比较" };
            NetPadExtStyle updated = null;
            NetPadOpenDialogManager editor = NetPadOpenDialogManager.Instance;

            // With false and no callback, no title selection message is expected.
            editor.Show(board, false);
            Assert.Empty(selected);
            editor.Show(board, true, (data, isUpdated) => updated = isUpdated ? data : null);
            Assert.True(editor.IsShow);
            Assert.Equal(Enumerable.Repeat(HttpParam.GetLocalNetPadURL("5"), 2), shown);
            Assert.Single(selected);

            // The test expects this edit to land on board itself, so the editor must hold the
            // given instance rather than a copy.
            editor.CurrentNetPad.heading = "有理数的大小";
            editor.SaveCommand.Execute(null);
            Assert.Same(board, saved.Single());
            Assert.Same(board, updated);
            Assert.Equal("有理数的大小", board.heading);
        }
    }
}
