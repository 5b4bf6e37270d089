using System;

namespace DalviTra
{
    public static class UserDataUpdataManager
    {
        /// <summary>
        /// 获取用户画板令牌：GlobalConfig.NetPadCode is left empty when signed out or when the
        /// service can't be asked; the callback runs either way.
        /// </summary>
        public static void GetNetPadCode(Action callback = null)
        {
            GlobalConfig.NetPadCode = string.Empty;
            if (UserInfo.IfLogin)
            {
                HttpHelper.Get(HttpParam.GetNetPadCodeURL(UserInfo.User.user_id, UserInfo.Token.access_token), false, false,
                    (st, response) => GlobalConfig.NetPadCode = response.data?.Trim() ?? string.Empty,
                    (msg, response) => LogHelper.Log("获取画板令牌失败: " + msg));
            }
            callback?.Invoke();
        }
    }
}
