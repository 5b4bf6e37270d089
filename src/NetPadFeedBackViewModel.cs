/*
 * Holds the feedback dialog's show state in one lazily created instance. Every write to IsShow,
 * even of an unchanged value, raises IsShowChangedEvent, and no property-changed notification is
 * sent.
 */
namespace DalviTra
{
    /// <summary>
    /// 画板反馈窗口
    /// </summary>
    public class NetPadFeedBackViewModel : IShapeOpenDialogVM
    {
        private static NetPadFeedBackViewModel instance;
        private bool isShow;

        public static NetPadFeedBackViewModel Instance
        {
            get { return instance ?? (instance = new NetPadFeedBackViewModel()); }
        }

        public IsShowChangedDelegate IsShowChangedEvent { get; set; }

        public bool IfOnlyCoverCenterEditor => false;

        public bool IsShow
        {
            get { return isShow; }
            set
            {
                isShow = value;
                IsShowChangedEvent?.Invoke();
            }
        }
    }
}
