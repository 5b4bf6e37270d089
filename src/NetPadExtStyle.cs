namespace DalviTra
{
    /// <summary>
    /// 画板数据，存放在画板图形的 extensionStyle 中
    /// </summary>
    public class NetPadExtStyle
    {
        public int id { get; set; }
        public string heading { get; set; }
        public string summary { get; set; }
        /// <summary>
        /// 权限
        /// </summary>
        public string jurisdiction { get; set; }
        public string thumbnail_url { get; set; }
        /// <summary>
        /// Where the thumbnail was downloaded into the presentation; the shape's used resource.
        /// </summary>
        public string thumbnail_local_path { get; set; }
    }
}
