/*
 * Backs a dialog that lets the user browse a remote catalogue of items grouped by section and
 * chapter, filter it by heading, and insert a chosen item into the editor. Show makes the dialog
 * visible and fetches the section tree once. Picking a section flows through ContentsDataItem into
 * SelectedContents, which requests that chapter's items and filters them against the search text.
 * A search runs from the search command, after a delay when SearchText changes, or when a
 * solution-load message reselects the section. The loading, empty-result and status properties are
 * reset on the exit paths of each request so the view can show progress and result counts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace DalviTra
{
    public class NetPadDialogVM : BaseVM, ISolutionVM
    {
        #region 变量
        /// <summary>
        /// Holds the latest instance; both the Instance getter and the constructor write it.
        /// </summary>
        private static NetPadDialogVM instance = null;
        private Visibility isShow = Visibility.Collapsed;
        #endregion

        #region 属性
        public static NetPadDialogVM Instance
        {
            get
            {
                // Creates an instance on first access; because the constructor also assigns
                // instance, any later direct construction replaces what Instance returns.
                return instance ?? (instance = new NetPadDialogVM());
            }
        }

        /// <summary>
        /// Invoked after every assignment to IsShow, whether or not the value changed; a null
        /// delegate means no listener.
        /// </summary>
        public IsShowChangedDelegate IsShowChangedEvent
        {
            get;
            set;
        }
        #endregion
        #region 构造函数
        public NetPadDialogVM()
        {
            isShow = Visibility.Collapsed;
            searchText = "";
            this._sectionDataItem = new ObservableCollection<NetPadCategory>();
            instance = this;
            // Subscribes to login and solution-load messages; only LoadSolutionSucceed has its own
            // case in ProcessEvent, and other ids fall to the base handling and the default
            // branch.
            Register(new List<dynamic>() { LoginEvents.SetUserInfoSucceed, SubjectSolutionEvents.LoadSolutionSucceed});
        }
        public override void ProcessEvent(MsgBase msg)
        {
            base.ProcessEvent(msg);
            switch (msg.msgId)
            {
              
                case SubjectSolutionEvents.LoadSolutionSucceed:
                    // The message data is turned into a code string and mapped by GetSection, so
                    // "1" selects the entry named "初中"; if no loaded section has that name,
                    // SelectedSection becomes null and the chapter list is left as it was.
                    SelectedSection = SectionDataItem.Where(p => p.name == GetSection(msg.data.ToString())).FirstOrDefault();
                    break;
                default:
                    break;
            }
        }
        #endregion
        /// <summary>
        /// 设置界面是否展示
        /// </summary>
        public Visibility IsShow
        {
            get { return isShow; }
            set
            {
                Set<Visibility>(ref isShow, value);
                IsShowChangedEvent?.Invoke();
            }
        }

        private bool showNext = false;
        /// <summary>
        /// 界面是否展示之前它下一个界面是否有展示，展示的上来的
        /// </summary>
        public bool ShowNext
        {
            get { return showNext; }
            set { Set<bool>(ref showNext, value); }
        }

        /// <summary>
        /// 是否展示加载动画
        /// </summary>
        private bool isShowLodingPic = false;
        public bool IsShowLodingPic 
        {
            get { return isShowLodingPic; }
            set { Set<bool>(ref isShowLodingPic, value); }
        }

        private bool _isShowEmpty = false;
        /// <summary>
        /// 展示暂无搜索结果
        /// </summary>
        public bool IsShowEmpty
        {
            get { return _isShowEmpty; }
            // Unlike the Set-based properties, this raises the change notification on every
            // assignment, even when the value is unchanged.
            set { _isShowEmpty = value; RaisePropertyChanged("IsShowEmpty"); }
        }
        /// <summary>
        /// 显示页面
        /// </summary>
        public void Show()
        {
            IsShow = Visibility.Visible;
            // Visibility is set first, so a delayed search arriving during the load passes the
            // visibility guard in NetPadSearch; the category tree is fetched only when
            // SectionDataItem is empty.
            LoadNetPadCategoryData();
        }
        private string searchText = "";
        /// <summary>
        /// 搜索内容
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Skipping equal values keeps a repeated assignment from scheduling another
                // delayed search.
                if (searchText == value)
                {
                    return;
                }
                searchText = value;
                RaisePropertyChanged("SearchText");
                // The delayed call runs NetPadSearch, which reads SearchText when it executes, so
                // the latest text is the one used.
                TimerHelper.Deley(400, () =>
                {
                    NetPadSearch();
                }, nameof(NetPadSearch));
            }
        }

        private string _statusText;
        /// <summary>
        /// 状态文本
        /// </summary>
        public string StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value;
                RaisePropertyChanged("StatusText");
            }
        }



        private NetPadCategory _netPadCategoryRoot;
        /// <summary>
        /// NetPad分类根节点
        /// </summary>
        public NetPadCategory NetPadCategoryRoot
        {
            get { return _netPadCategoryRoot; }
            set
            {
                _netPadCategoryRoot = value;
                RaisePropertyChanged("NetPadCategoryRoot");
            }
        }


        private ObservableCollection<NetPadCategory> _sectionDataItem;
        /// <summary>
        /// 学段数据
        /// </summary>
        public ObservableCollection<NetPadCategory> SectionDataItem
        {
            get { return _sectionDataItem; }
            set
            {
                _sectionDataItem = value;
                RaisePropertyChanged("SectionDataItem");
            }
        }

        private NetPadCategory _selectedSection;
        /// <summary>
        /// 选择的学段
        /// </summary>
        public NetPadCategory SelectedSection
        {
            get { return _selectedSection; }
            set
            {
                _selectedSection = value;
                // Only a section whose first child is named "数学" feeds the chapter list; for any
                // other section, or a null one, ContentsDataItem keeps the previous chapters.
                if (value != null && value.childrens != null && value.childrens.Count != 0 && value.childrens[0].name == "数学")
                {
                   
                    // Assigning ContentsDataItem selects its first chapter, which requests that
                    // chapter's items, so choosing a section starts a load.
                    ContentsDataItem = new ObservableCollection<NetPadCategory>(value.childrens[0].childrens);
                }    
                RaisePropertyChanged("SelectedSection");
            }
        }

        private ObservableCollection<NetPadCategory> _contentsDataItem;
        /// <summary>
        /// 目录数据
        /// </summary>
        public ObservableCollection<NetPadCategory> ContentsDataItem
        {
            get { return _contentsDataItem; }
            set
            {
                _contentsDataItem = value;
                // A null or empty list leaves SelectedContents unchanged.
                if (value != null && value.Count != 0)
                {
                    // This runs before the ContentsDataItem notification below, so the resource
                    // request has already started when the view sees the new list.
                    SelectedContents = value[0];
                }
                RaisePropertyChanged("ContentsDataItem");
            }
        }

        private NetPadCategory _selectedContents;
        /// <summary>
        /// 选择的目录
        /// </summary>
        public NetPadCategory SelectedContents
        {
            get { return _selectedContents; }
            set
            {
                _selectedContents = value;
                
                // Passes the searchText field, so changing chapter keeps the active filter; value
                // must not be null because its id is read directly.
                LoadNetPadResourceByCategoryId(value.id, searchText);
                RaisePropertyChanged("SelectedContents");
            }
        }

        private ObservableCollection<NetPadExtStyle> _netPadDataItem;
        /// <summary>
        /// NetPad资源数据
        /// </summary>
        public ObservableCollection<NetPadExtStyle> NetPadDataItem
        {
            get { return _netPadDataItem; }
            set
            {
                _netPadDataItem = value;
                RaisePropertyChanged("NetPadDataItem");
            }
        }
        /// <summary>
        /// 根据分类获取分类数据
        /// </summary>
        private void LoadNetPadCategoryData()
        {
          
            // The loading flag is cleared on every path below: cached data, missing code, parse
            // success or failure, request error and caught exceptions.
            IsShowLodingPic = true;
            // Sections are fetched only once; a non-empty collection counts as cached, so
            // reopening the dialog returns here.
            if (this.SectionDataItem.Count != 0)
            {
                IsShowLodingPic = false;
                return;
            }
            // The request is made inside GetNetPadCode's callback, so GlobalConfig.NetPadCode is
            // checked only after that call; an empty code ends the load with no sections.
            UserDataUpdataManager.GetNetPadCode(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(GlobalConfig.NetPadCode))
                    {
                        IsShowLodingPic = false;
                        return;
                    }
                    HttpRquestHelper.Get(HttpParam.GetNetPadResource(), response =>
                    {
                  
                        try
                        {
                            RootNetPadCategory resultModel = fastJSON.JSON.ToObject<RootNetPadCategory>(response.Data);
                            if (resultModel != null && resultModel.response?.content?.Count > 0)
                            {
                                try
                                {
                                    // Only the first root in content is used, and its children
                                    // become the sections.
                                    NetPadCategoryRoot = resultModel.response.content[0];
                                    if (NetPadCategoryRoot?.childrens?.Count > 0)
                                    {
                                        List<NetPadCategory> sectionDataItem = NetPadCategoryRoot?.childrens;
                                        // Cleared in place, so the same collection instance is
                                        // kept rather than replaced.
                                        SectionDataItem.Clear();
                                        for (int i = 0; i < NetPadCategoryRoot?.childrens?.Count; i++)
                                        {
                                            // Puts "小学" first and "初中" right after it, while other
                                            // sections keep server order. For server order [高中,
                                            // 初中, 小学]: 高中 is added, giving [高中]; for 初中 no "小学"
                                            // exists yet, so IndexOf(null) gives -1 and it goes to
                                            // index 0, giving [初中, 高中]; 小学 then goes to index 0,
                                            // giving [小学, 初中, 高中].
                                            if (sectionDataItem[i].name.Equals("小学"))
                                            {
                                                SectionDataItem.Insert(0, sectionDataItem[i]);
                                                continue;
                                            }
                                            if (sectionDataItem[i].name.Equals("初中"))
                                            {
                                                var data = SectionDataItem.FirstOrDefault(p => p.name.Equals("小学"));                                            
                                                SectionDataItem.Insert(SectionDataItem.IndexOf(data) + 1, sectionDataItem[i]);
                                                continue;
                                            }
                                            SectionDataItem.Add(sectionDataItem[i]);
                                        }
                                        // Selecting the first section cascades to its first
                                        // chapter and loads that chapter's items.
                                        SelectedSection = SectionDataItem[0];                                    
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.Log(ex.Message);
                                }

                            }
                            IsShowLodingPic = false;

                        }
                        catch (Exception)
                        {
                            IsShowLodingPic = false;
                        }

                    }, errorStr =>
                    {
                        // On request failure the tree and sections are replaced with empty ones,
                        // and the empty SectionDataItem lets the next Show try the fetch again.
                        NetPadCategoryRoot = new NetPadCategory();
                        SectionDataItem = new ObservableCollection<NetPadCategory>();
                        StatusText = string.Empty;
                        IsShowLodingPic = false;
                    });
                }
                catch (Exception e)
                {
                    IsShowLodingPic = false;
                    LogHelper.Log(e);
                }
            });
        }

        /// <summary>
        /// 根据分类ID获取资源数据
        /// </summary>
        /// <param name="id">分类ID</param>
        ///<param name="searchText">搜索文本</param>
        private void LoadNetPadResourceByCategoryId(string id ,string searchText = "")
        {
            // Reset before the request so an earlier empty-result message is hidden while the new
            // list loads.
            IsShowEmpty = false;
            //显示999个数据
            HttpHelper.Get(HttpParam.GetNetPadCategoryURL(id, 999,1), false, false, (st, model) =>
            {
                try
                {
                    RootNetPadData rndata = model.GetData<RootNetPadData>();
                    // If the response carries no data list, the previous items and status stay as
                    // they were.
                    if (rndata != null && rndata.response.content.data != null)
                    {
                        NetPadDataItem = new ObservableCollection<NetPadExtStyle>(rndata.response.content.data);
                        if (!string.IsNullOrEmpty(searchText))
                        {
                            // Filters in place by heading; j-- after each removal rechecks the
                            // index that the next item moved into. With [a, b] both failing: a is
                            // removed at j=0, j becomes -1 and then 0, and b is checked at index
                            // 0. Matching uses string.Contains, which is case-sensitive, and items
                            // with a null heading are removed.
                            for (int j = 0; j < NetPadDataItem.Count; j++)
                            {
                                if (NetPadDataItem[j].heading?.Contains(searchText) != true)
                                {
                                    NetPadDataItem.Remove(NetPadDataItem[j]);
                                    j--;
                                }
                            }
                        }
                        // An empty result clears the status and shows the empty message instead of
                        // a count.
                        if (NetPadDataItem.Count == 0)
                        {
                            StatusText = string.Empty;
                            IsShowEmpty = true;
                        }
                        else
                        {
                            // With three items left, the status reads "当前为您搜到相关结果3个".
                            StatusText = "当前为您搜到相关结果"+NetPadDataItem.Count+"个";
                        }
                    }
                }
                catch (Exception)
                {
                    // A parse failure clears the empty flag and status but keeps whatever list was
                    // already shown.
                    IsShowEmpty = false;
                    StatusText = string.Empty;
                }
            }, (msg, res) =>
            {
                // On request error only the status is cleared; the current list and empty flag
                // stay.
                StatusText = string.Empty;
            });
        }
        private RelayCommand searchButton;
        public RelayCommand SearchButton
        {
            get
            {
                if (searchButton == null)
                {
                   // Created on first access and reused afterwards.
                   searchButton= new RelayCommand(NetPadSearch);
                }
                return searchButton;
              
            }
        }
        public void NetPadSearch()
        {
            // Searches are ignored while the dialog is hidden, when HttpHelper reports no network,
            // or before a chapter is selected; in these cases no flag or list is reset.
            if (IsShow != Visibility.Visible)
            {
                return;
            }
            if (HttpHelper.IfNetworkReachable == false)
            {
                return;
            }
            if (SelectedContents == null)
            {
                return;
            }
            LoadNetPadResourceByCategoryId(SelectedContents.id, SearchText);
        }
        //关闭高级搜索   
        private RelayCommand _closeSerchCommand;
        public RelayCommand CloseSerchCommand
        {
           get
            {
                return _closeSerchCommand ?? (_closeSerchCommand = new RelayCommand(() =>
                {
                    // Clearing SearchText also schedules a debounced NetPadSearch. The direct
                    // reload below gives an immediate unfiltered list, when a chapter is
                    // selected, and the debounced call repeats it about 400 ms later.
                    SearchText = "";
                    if (SelectedContents != null)
                    {
                        LoadNetPadResourceByCategoryId(SelectedContents.id, SearchText);
                    }
                }));
            }
           
         }
        private RelayCommand<NetPadExtStyle> _selectedNetPadCommand;
        /// <summary>
        /// 选择NetPad
        /// </summary>
        public RelayCommand<NetPadExtStyle> SelectedNetPadCommand
        {
            get
            {
                return _selectedNetPadCommand ?? (_selectedNetPadCommand = new RelayCommand<NetPadExtStyle>((data) =>
                {
                    // A null parameter does nothing.
                    if (data != null)
                    {
                        // The thumbnail is downloaded first. On success its local path is stored
                        // on the item before NetPadShapeManager builds the shape, and the shape is
                        // then added to the editor; on failure nothing is added.
                        HttpDownloadHelper.DownloadFileToPresentation(data.thumbnail_url, (string name, bool ifSuccess) =>
                         {
                             if (ifSuccess)
                             {
                                 data.thumbnail_local_path = name;
                                 ShapesEditParams.PrepareEditorVM.AddNewShape(NetPadShapeManager.GetNetPadShape(data));
                             }
                         });
                    }
                }));
            }
        }
        /// <summary>
        /// 获取学段
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        private string GetSection(string section)
        {
            // Codes "0", "1" and "2" map to the three section names; any other value falls back to
            // "小学".
            string sectionName = "小学";
            switch (section)
            {
                case "0":
                    sectionName = "小学";
                    break;
                case "1":
                    sectionName = "初中";
                    break;
                case "2":
                    sectionName = "高中";
                    break;
                default:
                    break;
            }
            return sectionName;
        }
    }
}
