/*
 * Classes the NetPad service's JSON replies deserialize into. Each wraps its payload in
 * response.content, so a category reply reads {"response":{"content":[…]}}. The lowercase property
 * names match the JSON keys.
 */
using System.Collections.Generic;

namespace DalviTra
{
    /// <summary>
    /// 画板分类接口的返回
    /// </summary>
    public class RootNetPadCategory
    {
        public CategoryResponse response { get; set; }

        public class CategoryResponse
        {
            public List<NetPadCategory> content { get; set; }
        }
    }

    /// <summary>
    /// 画板列表接口的返回
    /// </summary>
    public class RootNetPadData
    {
        public DataResponse response { get; set; }

        public class DataResponse
        {
            public DataContent content { get; set; }
        }

        public class DataContent
        {
            public List<NetPadExtStyle> data { get; set; }
            /// <summary>
            /// The number of the last page for the requested page size.
            /// </summary>
            public int last_page { get; set; }
        }
    }

    /// <summary>
    /// 删除画板接口的返回
    /// </summary>
    public class DeleteNetpadRoot
    {
        public DeleteResponse response { get; set; }

        public class DeleteResponse
        {
            /// <summary>
            /// The delete result arrives as plain text, not as an object.
            /// </summary>
            public string content { get; set; }
        }
    }
}
