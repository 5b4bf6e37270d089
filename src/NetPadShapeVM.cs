using DalviTraModel;

namespace DalviTra
{
    /// <summary>
    /// 画板图形的视图模型，Shape 由宿主设置
    /// </summary>
    public class NetPadShapeVM : IShapeBaseVM
    {
        public Shape Shape { get; set; }
    }
}
