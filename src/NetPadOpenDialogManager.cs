/*
 * Drives the board editing dialog. Show stores the board, using a blank one for a new board, along
 * with the caller's callback. It then sets IsShow and messages the browser view with the board
 * page's URL; when editing, it also asks the view to select the title. SaveCommand sends the
 * current board to the page's save script through the messenger, then calls the stored callback.
 * Only the callback from the latest Show is kept.
 */
using DalviTra.CefSharpWeb;
using DalviTraTools;
using GalaSoft.MvvmLight.Command;
using System;

namespace DalviTra
{
    /// <summary>
    /// 画板编辑窗口
    /// </summary>
    public class NetPadOpenDialogManager : BaseVM, IShapeOpenDialogVM
    {
        private static NetPadOpenDialogManager instance;
        private bool isShow;
        private NetPadExtStyle currentNetPad;
        private Action<NetPadExtStyle, bool> callback;
        private RelayCommand saveCommand;

        public static NetPadOpenDialogManager Instance
        {
            get { return instance ?? (instance = new NetPadOpenDialogManager()); }
        }

        public IsShowChangedDelegate IsShowChangedEvent { get; set; }

        public bool IfOnlyCoverCenterEditor => false;

        public bool IsShow
        {
            get { return isShow; }
            set
            {
                // MvvmLight's Set raises PropertyChanged only when the value changes, but
                // IsShowChangedEvent below fires on every write.
                Set(ref isShow, value);
                IsShowChangedEvent?.Invoke();
            }
        }

        /// <summary>
        /// 正在编辑的画板，标题框绑定它的 heading
        /// </summary>
        public NetPadExtStyle CurrentNetPad
        {
            get { return currentNetPad; }
            private set { Set(ref currentNetPad, value); }
        }

        /// <summary>
        /// 保存：the page's Save script gets the board, then the caller is told it was updated.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get { return saveCommand ?? (saveCommand = new RelayCommand(Save)); }
        }

        /// <summary>
        /// 打开画板；data 为空时新建画板
        /// </summary>
        public void Show(NetPadExtStyle data, bool isEdit, Action<NetPadExtStyle, bool> callback = null)
        {
            // A null board becomes a blank NetPadExtStyle with id 0. The URL below is built from
            // data, not from CurrentNetPad, so a new board sends an empty id instead of "0".
            CurrentNetPad = data ?? new NetPadExtStyle();
            this.callback = callback;
            IsShow = true;
            // IsShow is set first, so the dialog is shown before its page is loaded.
            MessengerHelper.Send(NetPadEvents.ShowNormal, HttpParam.GetLocalNetPadURL(data == null ? string.Empty : data.id.ToString()));
            if (isEdit)
            {
                MessengerHelper.Send(NetPadEvents.SelectTitle);
            }
        }

        private void Save()
        {
            MessengerHelper.Send(NetPadEvents.CallWebSave, CurrentNetPad);
            // The callback gets true right after the message is sent, without any result from the
            // page.
            callback?.Invoke(CurrentNetPad, true);
        }
    }
}
