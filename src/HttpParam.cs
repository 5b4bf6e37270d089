/*
 * Builds the NetPad service URLs by appending paths directly to GlobalConfig.NetPadServer, so that
 * address must end with a slash. Every URL except the one that requests the code carries
 * GlobalConfig.NetPadCode. Every caller-supplied string goes through Uri.EscapeDataString, so an &
 * or = inside an id cannot split the query.
 */
using System;

namespace DalviTra
{
    /// <summary>
    /// 画板服务的接口地址
    /// </summary>
    public static class HttpParam
    {
        /// <summary>
        /// Read afresh on each call, so a URL built before GetNetPadCode has stored a code carries
        /// an empty code.
        /// </summary>
        private static string Code => Escape(GlobalConfig.NetPadCode);

        private static string Escape(string value)
        {
            // A null becomes empty, which gives "key=" with no value rather than an exception.
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        /// <summary>
        /// 获取用户画板令牌
        /// </summary>
        public static string GetNetPadCodeURL(string userId, string accessToken)
        {
            return $"{GlobalConfig.NetPadServer}netpad/code?user_id={Escape(userId)}&access_token={Escape(accessToken)}";
        }

        /// <summary>
        /// 画板分类目录
        /// </summary>
        public static string GetNetPadResource()
        {
            return $"{GlobalConfig.NetPadServer}netpad/categories?code={Code}";
        }

        /// <summary>
        /// 分类下的画板
        /// </summary>
        public static string GetNetPadCategoryURL(string id, int pageSize, int pageNo)
        {
            return $"{GlobalConfig.NetPadServer}netpad/boards?category_id={Escape(id)}&page_size={pageSize}&page={pageNo}&code={Code}";
        }

        /// <summary>
        /// 我的画板
        /// </summary>
        public static string GetMyNetPadURL(int pageSize, int pageNo)
        {
            return $"{GlobalConfig.NetPadServer}netpad/my?page_size={pageSize}&page={pageNo}&code={Code}";
        }

        /// <summary>
        /// 删除画板; the board's id goes in the body, see DeleteNetPadById.
        /// </summary>
        public static string GetDeleteNetPadURL(int id)
        {
            return $"{GlobalConfig.NetPadServer}netpad/boards?code={Code}";
        }

        /// <summary>
        /// 删除画板的请求体
        /// </summary>
        public static string DeleteNetPadById(string id)
        {
            // A form-encoded body, for example "id=42".
            return "id=" + Escape(id);
        }

        /// <summary>
        /// 画板网页；id 为空时新建画板
        /// </summary>
        public static string GetLocalNetPadURL(string padId)
        {
            // An empty padId yields "id=&code=…", which the page treats as a new board.
            return $"{GlobalConfig.NetPadServer}netpad/board?id={Escape(padId)}&code={Code}";
        }
    }
}
