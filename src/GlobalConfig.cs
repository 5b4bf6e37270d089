namespace DalviTra
{
    public static class GlobalConfig
    {
        /// <summary>
        /// 用户画板令牌，由 UserDataUpdataManager.GetNetPadCode 获取
        /// </summary>
        public static string NetPadCode { get; set; } = string.Empty;

        /// <summary>
        /// The NetPad service's address, ending with a slash; the host sets it at start.
        /// </summary>
        public static string NetPadServer { get; set; } = string.Empty;
    }
}
