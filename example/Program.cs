using DalviTra;
using NetPadServiceStub;
using System;
using System.Linq;
using System.Threading;

namespace NetPadExample
{
    /// <summary>
    /// Does what the whiteboard host does before the My boards dialog shows: signs in, points the
    /// plug-in at the NetPad service, and opens the dialog as the toolbar would.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using (NetPadService service = new NetPadService())
            {
                GlobalConfig.NetPadServer = service.Address;
                UserInfo.IfLogin = true;
                UserInfo.User.user_id = "1001";
                UserInfo.Token.access_token = "example-token";

                NetPadResourceDialogVM dialog = NetPadResourceDialogVM.Instance;
                dialog.Show();

                Console.WriteLine(dialog.CurrentTitle);
                Console.WriteLine("学段: " + string.Join(", ", dialog.GradeList.Select(p => p.Name)));
                Console.WriteLine($"第 {dialog.PageNo} 页，共 {dialog.TotalPage} 页");
                foreach (NetPadExtStyle board in dialog.NetPadExtsList)
                {
                    Console.WriteLine($"{board.id}\t{board.heading}");
                }
                // The dialog caches the list in the background; the host would still be running.
                SpinWait.SpinUntil(() => ConfigParam.Get(dialog.DBNetPadKey) != null, 5000);
            }
        }
    }
}
