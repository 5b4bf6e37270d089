/*
 * One node of the board category tree with its children; the selection and expansion flags notify
 * bound views through ObservableObject, but the data properties raise no change notifications.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;

namespace DalviTra
{
    /// <summary>
    /// 画板分类：根节点之下依次为学段、学科、章节
    /// </summary>
    public class NetPadCategory : ObservableObject
    {
        private bool isSelected;
        private bool isExpanded;

        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// A leaf has an empty list, or none.
        /// </summary>
        public List<NetPadCategory> childrens { get; set; }
        /// <summary>
        /// 是否为目录树的顶层节点
        /// </summary>
        public bool is_root { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            // Set notifies only when the value changes; assigning the same value raises no
            // PropertyChanged.
            set { Set(ref isSelected, value); }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { Set(ref isExpanded, value); }
        }
    }
}
