/*
 * Exercises the board dialog view model end to end against the board service at
 * GlobalConfig.NetPadServer, with fixed boards and categories behind it. Each test builds a fresh
 * dialog, calls Show first to fetch the token, stages, tree and first page, then drives it through
 * commands and property setters and checks the visible list and flags. Several tests change static
 * state that other code reads (GlobalConfig.NetPadServer, GlobalConfig.NetPadCode, UserInfo,
 * Console.Out, NetPadOpenDialogManager.Instance). Open events are caught with Listen, and
 * DeadAddress stands in for an unreachable service.
 */
using DalviTra;
using DalviTra.CefSharpWeb;
using DalviTraTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace NetPad.Tests
{
    /// <summary>
    /// The My boards dialog, as the host's toolbar opens it.
    /// </summary>
    public class NetPadResourceDialogVMTests : NetPadTestBase
    {
        /// <summary>
        /// Ids of the default user's first page of boards, in display order: ten rows, with 15 and
        /// 16 left for page 2, so TotalPage is 2.
        /// </summary>
        private static readonly int[] MyFirstPage = { 1, 2, 4, 6, 7, 8, 10, 11, 12, 13 };

        /// <summary>
        /// xUnit creates a new test class instance for every test, so each test starts with an
        /// unshown dialog.
        /// </summary>
        private readonly NetPadResourceDialogVM dialog = new NetPadResourceDialogVM();

        private int[] Ids()
        {
            // Projects the shown rows to their ids so assertions check both membership and order.
            return dialog.NetPadExtsList.Select(p => p.id).ToArray();
        }

        [Fact]
        public void Show_ListsMyFirstPage_TheStagesInOrder_AndTheFirstStagesMathTree()
        {
            dialog.Show();

            Assert.True(dialog.IsShow);
            Assert.Equal("我的画板", dialog.CurrentTitle);
            Assert.Equal(new[] { "小学", "初中", "高中" }, dialog.GradeList.Select(p => p.Name));
            Assert.Equal(new[] { "第一单元 认识图形", "第二单元 20以内的加法" }, dialog.CategoryTreeList.Select(p => p.name));
            Assert.All(dialog.CategoryTreeList, p => Assert.True(p.is_root));
            Assert.Equal(MyFirstPage, Ids());
            Assert.Equal(2, dialog.TotalPage);
            Assert.True(dialog.IsShowNetPadList);
            Assert.True(dialog.IsShowPage);
        }

        [Fact]
        public void PageNo_LoadsThatPage()
        {
            dialog.Show();
            // Setting PageNo alone triggers the fetch; no command is needed.
            dialog.PageNo = 2;

            Assert.Equal(new[] { 15, 16 }, Ids());
            Assert.Equal(2, dialog.TotalPage);
        }

        [Fact]
        public void Tree_StageShowsItsMathTree_BranchToggles_LeafListsItsFirstPage_MyNetpadGoesBack()
        {
            dialog.Show();
            dialog.PageNo = 2;
            // Picking the second stage replaces the tree with that stage's roots.
            dialog.CurrentGradeModel = dialog.GradeList[1];
            Assert.Equal(new[] { "第一章 有理数", "第二章 整式的加减" }, dialog.CategoryTreeList.Select(p => p.name));

            NetPadCategory chapter = dialog.CategoryTreeList[0];
            // A node with children only flips IsExpanded and leaves the title and list alone.
            dialog.ClickTreeItemCommand.Execute(chapter);
            Assert.True(chapter.IsExpanded);
            Assert.Equal("我的画板", dialog.CurrentTitle);
            dialog.ClickTreeItemCommand.Execute(chapter);
            Assert.False(chapter.IsExpanded);

            // A leaf loads its own first page, so PageNo drops from 2 back to 1 and IsMyNetPad
            // turns off.
            dialog.ClickTreeItemCommand.Execute(chapter.childrens[0]);
            Assert.Equal("1.1 正数和负数", dialog.CurrentTitle);
            Assert.Equal(new[] { 1, 2, 3 }, Ids());
            Assert.Equal(1, dialog.PageNo);
            Assert.Equal(1, dialog.TotalPage);
            Assert.False(dialog.IsMyNetPad);

            // A chapter the service sends without a children list is a leaf too.
            dialog.ClickTreeItemCommand.Execute(dialog.CategoryTreeList[1]);
            Assert.Equal("第二章 整式的加减", dialog.CurrentTitle);
            Assert.Equal(new[] { 6, 7, 15 }, Ids());

            // Goes back to the user's own boards from page 1.
            dialog.MyNetpadCommand.Execute(null);
            Assert.Equal("我的画板", dialog.CurrentTitle);
            Assert.Equal(MyFirstPage, Ids());
            Assert.True(dialog.IsMyNetPad);
        }

        [Fact]
        public void Delete_AsksFirst_ThenDeletesOnTheServiceAndReloads()
        {
            dialog.Show();
            // Id 3 is not on the shown page, so no confirmation opens.
            dialog.OnDeleteCommand.Execute(3);
            Assert.False(dialog.DeleteIsShow);

            dialog.OnDeleteCommand.Execute(4);
            Assert.True(dialog.DeleteIsShow);
            Assert.Contains(4, Ids());

            // Confirming deletes board 4 and reloads the same page, so 15 moves up from page 2 to
            // keep ten rows.
            dialog.DeleteIsOk = true;
            Assert.False(dialog.DeleteIsShow);
            Assert.Equal("删除成功", dialog.MessageText);
            Assert.Equal(new[] { 1, 2, 6, 7, 8, 10, 11, 12, 13, 15 }, Ids());

            // In a category, that category's list is the one reloaded.
            dialog.CurrentGradeModel = dialog.GradeList[1];
            dialog.ClickTreeItemCommand.Execute(dialog.CategoryTreeList[0].childrens[0]);
            dialog.OnDeleteCommand.Execute(2);
            // Passing through null first makes the later true a real change from the earlier true.
            dialog.DeleteIsOk = null;
            dialog.DeleteIsOk = true;
            Assert.Equal(new[] { 1, 3 }, Ids());
            // A successful delete inside a category leaves the list message cleared.
            Assert.Null(dialog.MsgText);
        }

        [Fact]
        public void Insert_FindsTheRowById_AndDownloadsItsThumbnailIntoThePresentation()
        {
            dialog.Show();
            dialog.SelectedNetPadIndex = -1;
            // Id 6 sits at index 3 of the first page (1, 2, 4, 6), so the command selects that
            // row.
            dialog.InsertCommand.Execute(6);

            Assert.Equal(3, dialog.SelectedNetPadIndex);
            Assert.True(File.Exists(dialog.NetPadExtsList[3].thumbnail_local_path));

            // The pressed row's board is inserted, not the selected one's.
            dialog.SelectedNetPadIndex = 1;
            // Id 8 is at index 5, so the selection moves from 1 to 5 and row 1 gets no thumbnail.
            dialog.InsertCommand.Execute(8);
            Assert.Equal(5, dialog.SelectedNetPadIndex);
            Assert.True(File.Exists(dialog.NetPadExtsList[5].thumbnail_local_path));
            Assert.Null(dialog.NetPadExtsList[1].thumbnail_local_path);
        }

        [Fact]
        public void NewAdd_HidesTheDialog_AndOpensTheEditorOnANewBoard()
        {
            List<object> opened = Listen(NetPadEvents.ShowNormal);
            dialog.Show();
            dialog.NewAddCommand.Execute(null);

            Assert.False(dialog.IsShow);
            Assert.True(NetPadOpenDialogManager.Instance.IsShow);
            // A new board has id 0 and opens the local editor address with an empty id.
            Assert.Equal(0, NetPadOpenDialogManager.Instance.CurrentNetPad.id);
            Assert.Equal(HttpParam.GetLocalNetPadURL(string.Empty), opened.Single());

            // The dialog is already hidden, so a second press sends no further open event.
            dialog.NewAddCommand.Execute(null);
            Assert.Single(opened);
        }

        [Fact]
        public void TwoClicksOnOneRowWithin300ms_OpenTheEditorOnIt()
        {
            List<object> opened = Listen(NetPadEvents.ShowNormal);
            dialog.Show();
            dialog.SelectedNetPadIndex = 1;
            // Clicks on rows 1 and 2 are 20 ms apart but on different rows, so nothing opens.
            dialog.SingleClickCommand.Execute(null);
            Thread.Sleep(20);
            dialog.SelectedNetPadIndex = 2;
            dialog.SingleClickCommand.Execute(null);
            Thread.Sleep(350);
            // The same row again, but about 350 ms later, past the 300 ms window, so still nothing
            // opens.
            dialog.SingleClickCommand.Execute(null);
            Assert.Empty(opened);

            Thread.Sleep(20);
            // Row 2 twice within 20 ms opens it; that row's id is 4, which is why the editor
            // address carries "4".
            dialog.SingleClickCommand.Execute(null);
            Assert.False(dialog.IsShow);
            Assert.Same(dialog.NetPadExtsList[2], NetPadOpenDialogManager.Instance.CurrentNetPad);
            Assert.Equal(HttpParam.GetLocalNetPadURL("4"), opened.Single());
        }

        [Fact]
        public void FailedLoad_SaysSo_AndRetryReloads()
        {
            dialog.Show();
            // The working address is kept so it can be put back before retrying.
            string address = GlobalConfig.NetPadServer;
            GlobalConfig.NetPadServer = DeadAddress();
            dialog.PageNo = 2;

            // A failed fetch shows the retry message and button, hides paging and empties the
            // list.
            Assert.Equal("加载失败，请检查网络后", dialog.MsgText);
            Assert.True(dialog.IsShowRetry);
            Assert.False(dialog.IsShowPage);
            Assert.Empty(dialog.NetPadExtsList);

            GlobalConfig.NetPadServer = address;
            // Retry repeats the last request, here page 2, now against the working service.
            dialog.RetryCommand.Execute(null);
            Assert.Equal(new[] { 15, 16 }, Ids());
            Assert.Null(dialog.MsgText);

            // A category that failed to load is what retry asks for again.
            dialog.CurrentGradeModel = dialog.GradeList[1];
            GlobalConfig.NetPadServer = DeadAddress();
            // The failed request is the category's, so that is what the later retry fetches.
            dialog.ClickTreeItemCommand.Execute(dialog.CategoryTreeList[0].childrens[0]);
            Assert.Empty(dialog.NetPadExtsList);
            GlobalConfig.NetPadServer = address;
            dialog.RetryCommand.Execute(null);
            Assert.Equal(new[] { 1, 2, 3 }, Ids());
        }

        [Fact]
        public void ExpiredCode_GetsANewCode_AndTellsTheUser()
        {
            dialog.Show();
            // The service rejects this code, which makes the dialog fetch a new token.
            GlobalConfig.NetPadCode = "expired";
            TextWriter output = Console.Out;
            StringWriter tips = new StringWriter();
            // The token-renewed tip is written to the console, so output is captured here and
            // always restored in finally.
            Console.SetOut(tips);
            try
            {
                dialog.PageNo = 2;
            }
            finally
            {
                Console.SetOut(output);
            }

            Assert.Equal("加载失败，请检查网络后", dialog.MsgText);
            Assert.Contains("画板令牌已更新", tips.ToString());
            // The request that met the rejected code still fails, but the renewed code lets retry
            // succeed.
            Assert.NotEqual("expired", GlobalConfig.NetPadCode);
            dialog.RetryCommand.Execute(null);
            Assert.Equal(new[] { 15, 16 }, Ids());
        }

        [Fact]
        public void SignedOut_NoCode_SaysSo_AndLoadsNothing()
        {
            // Signed out under this user id no token is obtained, so the code is set to an empty
            // string and nothing else loads.
            UserInfo.IfLogin = false;
            UserInfo.User.user_id = "3003";
            dialog.Show();

            Assert.Equal("获取用户画板令牌失败，无法获取画板数据", dialog.MessageText);
            Assert.Equal(string.Empty, GlobalConfig.NetPadCode);
            Assert.Empty(dialog.NetPadExtsList);
            Assert.Empty(dialog.GradeList);
        }

        [Fact]
        public void ReLogin_EmptiesTheList()
        {
            dialog.Show();
            // A re-login message clears the shown boards and hides the list.
            MessengerHelper.Send(LoginEvents.ReLogin);

            Assert.Empty(dialog.NetPadExtsList);
            Assert.False(dialog.IsShowNetPadList);
        }

        [Fact]
        public void Show_ListsTheCachedBoards_WhenTheServiceDoesNotAnswer()
        {
            UserInfo.User.user_id = "2002";
            dialog.Show();
            // Boards are cached under DBNetPadKey off the calling thread, so this waits up to 5000
            // ms for the entry.
            Assert.True(SpinWait.SpinUntil(() => ConfigParam.Get(dialog.DBNetPadKey) != null, 5000));

            GlobalConfig.NetPadServer = DeadAddress();
            NetPadResourceDialogVM reopened = new NetPadResourceDialogVM();
            // With the service unreachable and no token, the new dialog falls back to this user's
            // cached boards.
            reopened.Show();
            Assert.Equal("获取用户画板令牌失败，无法获取画板数据", reopened.MessageText);
            Assert.Equal(new[] { 3, 5, 9, 14 }, reopened.NetPadExtsList.Select(p => p.id));
        }
    }
}
