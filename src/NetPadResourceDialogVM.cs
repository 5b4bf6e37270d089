/*
 * A singleton view model for a dialog that lists drawing-board resources. It lists either the
 * user's own boards or the boards of a category picked from a tree. Show switches to own-boards
 * mode and calls LoadData. LoadData fills the list from a per-user JSON cache, then, once a board
 * code is available, loads the category tree and a page of own boards over HTTP. CurrentCategory,
 * IsMyNetPad and PageNo decide which request a retry, a page change or a delete sends, and
 * response callbacks drop results when that mode has changed in the meantime. Row actions find
 * their board through SelectedNetPadIndex, and deleting takes two steps: OnDeleteCommand shows a
 * confirmation, and setting DeleteIsOk to true sends the request.
 */
namespace DalviTra
{
    using fastJSON;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using DalviTra.Model;
    using DalviTra.ViewModel.General;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;

    /// <summary>
    /// 画板资源窗口
    /// </summary>
    public class NetPadResourceDialogVM : BaseVM, IShapeOpenDialogVM
    {
        /// <summary>
        /// 单例
        /// </summary>
        private static NetPadResourceDialogVM instance;

        /// <summary>
        /// 最近一次单击时间
        /// </summary>
        private long lastClickTime;

        /// <summary>
        /// 双击修改 <see cref="NetPadExtsList"/>时 最近一次单击的索引
        /// </summary>
        private int lastIndex;

        /// <summary>
        /// 我的画板的key
        /// </summary>
        private const string DB_NETPAD_KEY = "MyNetPad-";

        /// <summary>
        /// 每页条数
        /// </summary>
        private const int PAGE_SIZE = 10;

        /// <summary>
        /// 当前画板目录
        /// </summary>
        private NetPadCategory currentCategory;

        /// <summary>
        /// 画板资源列表集合
        /// </summary>
        private ObservableCollection<NetPadExtStyle> netPadExtsList;

        /// <summary>
        /// 目录树数据集合
        /// </summary>
        private List<NetPadCategory> categoryTreeList;

        /// <summary>
        /// 当前选中的画板资源对象的索引值
        /// </summary>
        private int selectedNetPadIndex;

        /// <summary>
        /// 阶段下拉框数据集合
        /// </summary>
        private List<ComboxItemModel> gradeList;

        /// <summary>
        /// 阶段下拉框当前选择的数据
        /// </summary>
        private ComboxItemModel currentGradeModel;

        /// <summary>
        /// 是否删除弹窗显示
        /// </summary>
        private bool deleteIsShow;

        /// <summary>
        /// 是否删除弹窗
        /// </summary>
        private bool? deleteIsOk;

        /// <summary>
        /// 画板弹窗显示提示文本
        /// </summary>
        private string messageText;

        /// <summary>
        ///  画板弹窗显示提示文本 是否显示
        /// </summary>
        private bool messageIsShow;

        /// <summary>
        /// 是否显示
        /// </summary>
        private bool isShow;

        /// <summary>
        /// 是否显示画板资源列表
        /// </summary>
        private bool isShowNetPadList;

        /// <summary>
        /// 是否为我的画板 true：我的画板 false：其他画板
        /// </summary>
        private bool isMyNetPad;

        /// <summary>
        /// 当前标题
        /// </summary>
        private string currentTitle;

        /// <summary>
        /// 总页数
        /// </summary>
        private int totalPage;

        /// <summary>
        /// 当前页
        /// </summary>
        private int pageNo;

        /// <summary>
        /// 提示文本
        /// </summary>
        private string msgText;

        /// <summary>
        /// 是否重试
        /// </summary>
        private bool isShowRetry;

        /// <summary>
        /// 是否删除
        /// </summary>
        private RelayCommand<int> onDeleteCommand;

        /// <summary>
        /// 插入画板
        /// </summary>
        private RelayCommand<int> insertNetPadBtn;

        /// <summary>
        /// 新建画板
        /// </summary>
        private RelayCommand newAddNetPadBtn;

        /// <summary>
        /// 双击修改数据 单击处理鼠标事件
        /// </summary>
        private RelayCommand singleClickCommand;

        /// <summary>
        /// 点击目录树某项
        /// </summary>
        private RelayCommand<object> clickTreeItemCommand;

        /// <summary>
        /// 我的画板
        /// </summary>
        private RelayCommand myNetpadCommand;
        
        /// <summary>
        /// 处理重试
        /// </summary>
        private RelayCommand retryCommand;
        /// <summary>
        /// 单例
        /// </summary>
        public static NetPadResourceDialogVM Instance
        {
            // Creates the instance lazily. The constructor also assigns instance, so the most
            // recently constructed object becomes the one Instance returns.
            get { return instance ?? (instance = new NetPadResourceDialogVM()); }
        }


        /// <summary>
        /// 显示状态改变事件
        /// </summary>
        public IsShowChangedDelegate IsShowChangedEvent
        { get; set; }

        /// <summary>
        /// 构造
        /// </summary>
        public NetPadResourceDialogVM()
        {
            // -1 matches no row, so the first click after construction can never complete a double
            // click.
            lastIndex = -1;
            // Sets the backing field and not PageNo, because the PageNo setter would start a
            // network load during construction.
            pageNo = 1;
            instance = this;
            NetPadExtsList = new ObservableCollection<NetPadExtStyle>();
            CategoryTreeList = new List<NetPadCategory>();
            GradeList = new List<ComboxItemModel>();
            // Keeps IsShowNetPadList in step with this collection object only. Clear and refill
            // this collection rather than assigning a new one through the setter.
            NetPadExtsList.CollectionChanged += NetPadExtsList_CollectionChanged;
            // Subscribes to re-login messages, which ProcessEvent below handles by clearing the
            // list.
            Register(new List<object> { LoginEvents.ReLogin });
        }

        /// <summary>
        /// 是否将浮层范围限制在中间画板
        /// </summary>
        public bool IfOnlyCoverCenterEditor => false;


        /// <summary>
        /// 显示弹窗
        /// </summary>
        public void Show(bool isNeedUpdate = true)
        {
            // The IsShow setter raises IsShowChangedEvent on every assignment, even when the
            // dialog is already shown.
            IsShow = true;
            // With isNeedUpdate false, the dialog reopens with the previous list, category and
            // page unchanged.
            if (isNeedUpdate)
            {
                // The IsMyNetPad setter resets paging only when the value actually changes from
                // false. If the dialog was already in own-boards mode, PageNo keeps its last
                // value.
                IsMyNetPad = true;
                //默认显示我的画板数据源
                CurrentCategory = null;
                LoadData();
            }
        }

        /// <summary>
        /// 消息处理函数
        /// </summary>
        /// <param name="msg"></param>
        public override void ProcessEvent(MsgBase msg)
        {
            // Runs the base handling first, then reacts only to LoginEvents. Any other message id
            // falls through the switch.
            base.ProcessEvent(msg);
            switch (msg.msgId)
            {
                case LoginEvents e:
                    {
                        switch (e)
                        {
                            case LoginEvents.ReLogin:
                                {
                                    // Clears the boards shown for the previous login. Each user's
                                    // cache uses a separate key (see DBNetPadKey), so the next
                                    // load reads the new user's own cache.
                                    NetPadExtsList?.Clear();
                                }
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 从数据库获取数据
        /// </summary>
        private void InitDataByDB()
        {
            try
            {
                string data = ConfigParam.Get(DBNetPadKey);
                // With no cached text yet, the method returns and the list is left as it is.
                if (data == null || string.IsNullOrEmpty(data))
                {
                    return;
                }
                //读取数据
                List<NetPadExtStyle> list = JSON.ToObject<List<NetPadExtStyle>>(data);
                // A null result or an empty array leaves the list unchanged.
                if (list?.Count > 0)
                {
                    // In category mode the cache replaces the list. In own-boards mode cached
                    // boards are merged by id. For example, if the list holds ids 1 and 2 and the
                    // cache holds 2 and 3, only 3 is added, giving 1, 2, 3.
                    if (!IsMyNetPad)
                    {
                        NetPadExtsList.Clear();
                    }
                    foreach (var item in list)
                    {
                        if (!NetPadExtsList.Any(p => p.id == item.id))
                        {
                            NetPadExtsList.Add(CloneUtil.LightClone(item));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read or parse failure is only logged, and the list keeps whatever it already
                // held.
                LogHelper.Log(ex);
            }
        }

        /// <summary>
        /// 缓存数据到数据库
        /// </summary>
        private void SaveDataToDB()
        {
            // Copied on the calling thread before the background work starts, so that work never
            // reads the observable collection while the UI thread changes it.
            List<NetPadExtStyle> boards = NetPadExtsList.ToList();
            //开线程 保证页面刷新
            AsynHelper.AsynDo(() =>
            {
                try
                {
                    // Serializes a copy of the whole current list, taken before the thread
                    // starts, so the cache holds only the last page fetched, not every page.
                    string data = JSON.ToJSON(boards);
                    // Guards only against a null or empty serializer result. An empty list
                    // serializes to a non-empty array text and is still stored.
                    if (!string.IsNullOrEmpty(data))
                    {
                        ConfigParam.Set(DBNetPadKey, data);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log(ex);
                }
            });
        }

        /// <summary>
        /// Shows cached boards immediately through InitDataByDB, which runs synchronously before
        /// the board-code request. The network results arrive later, in the callback.
        /// </summary>
        public override void LoadData()
        {
            InitDataByDB();
            UserDataUpdataManager.GetNetPadCode(() =>
            {
                try
                {
                    // Without a board code, neither the tree nor the list is requested, and the
                    // message banner explains why.
                    if (string.IsNullOrEmpty(GlobalConfig.NetPadCode))
                    {
                        MessageText = "获取用户画板令牌失败，无法获取画板数据";
                        return;
                    }
                    // Returns at once when the tree and the stage list are already loaded.
                    // OnMyNetpad then reads the cache again and requests the current page of own
                    // boards.
                    LoadNetPadCategoryData();
                    OnMyNetpad();
                }
                catch (Exception ex)
                {
                    LogHelper.Log(ex);
                }
            });
        }

        /// <summary>
        /// 令牌过期
        /// </summary>
        /// <param name="strData"></param>
        private void CodePastDue(string strData)
        {
            // Acts only when the raw response text contains the expired-code marker. It fetches a
            // new code and tells the user to reopen the dialog, but does not resend the request
            // that failed.
            if (!string.IsNullOrEmpty(strData) && strData.Contains("错误code"))
            {
                TipManager.Tips("画板令牌已过期,正在重新获取，请稍等");
                //获取新的授权
                UserDataUpdataManager.GetNetPadCode(() =>
                {
                    TipManager.Tips("画板令牌已更新,请重新打开画板");
                });
            }
        }

        /// <summary>
        /// 加载我的画板数据
        /// </summary>
        private void LoadMyNetPadResource()
        {
            // Shows the loading text and hides the retry button until a callback replaces them.
            SetLoadString();
            HttpHelper.Get(HttpParam.GetMyNetPadURL(PageSize, PageNo), isPlay: false, isRefresh: false, (string st, ResponseModel model) =>
            {
                try
                {
                    var netData = model.GetData<RootNetPadData>();
                    // A null response or content object throws, and the catch below shows the
                    // failure text and clears the list.
                    if (netData != null && netData.response.content.data != null)
                    {
                        // Stale-response guard. If the user picked a category or left own-boards
                        // mode while this request was in flight, the page is discarded so it
                        // cannot overwrite the category list.
                        if (CurrentCategory != null || !IsMyNetPad)
                        {
                            return;
                        }
                        NetPadExtsList.Clear();
                        // last_page feeds TotalPage, and through it IsShowPage, which shows the
                        // pager only when this is above 1.
                        TotalPage = netData.response.content.last_page;
                        foreach (var item in netData.response.content.data)
                        {
                            this.NetPadExtsList.Add(item);
                        }
                        // Only own-boards pages are cached. Category results are never written to
                        // the per-user key.
                        SaveDataToDB();//缓存至数据库
                        SetLoadFinishString();
                    }
                }
                catch (Exception ex)
                {
                    // On a parse failure the list is emptied and the raw text is checked for an
                    // expired board code.
                    SetLoadFailString();
                    NetPadExtsList?.Clear();
                    CodePastDue(model.data);
                    LogHelper.Log(ex);
                }
            },
            (string msg, ResponseModel response) =>
            {
                // The failure text is set even for a stale response. The list and the message
                // banner are touched only while the dialog is still in own-boards mode.
                SetLoadFailString();
                if (CurrentCategory != null || !IsMyNetPad)
                {
                    return;
                }
                MessageText = msg;
                NetPadExtsList?.Clear();
            });
        }

        /// <summary>
        /// 重置树子菜单状态
        /// </summary>
        /// <param name="categoryList"></param>
        private void ResetTreeState(List<NetPadCategory> categoryList)
        {
            // Clears IsSelected at every depth of the tree, leaving IsExpanded as it is. An empty
            // or null list ends the recursion.
            if (categoryList?.Count > 0)
            {
                foreach (var item in categoryList)
                {
                    item.IsSelected = false;
                    if (item.childrens?.Count > 0)
                    {
                        ResetTreeState(item.childrens);
                    }
                }
            }
        }

        /// <summary>
        /// 加载画板 目录树数据
        /// </summary>
        private void LoadNetPadCategoryData()
        {
            // Skips the request only when the root already has children and the stage list is
            // filled. A null root always leads to a request.
            if (NetPadCategoryRoot?.childrens.Count > 0)
            {
                if (GradeList?.Count > 0)
                {
                    return;
                }
            }
            HttpRquestHelper.Get(HttpParam.GetNetPadResource(), response =>
            {
                try
                {
                    // Only the first element of content is used as the tree root. Its direct
                    // children are the stages offered in the drop-down.
                    var model = JSON.ToObject<RootNetPadCategory>(response.Data);
                    if (model != null && model.response?.content?.Count > 0)
                    {
                        try
                        {
                            NetPadCategoryRoot = model.response.content[0];
                            if (NetPadCategoryRoot?.childrens?.Count > 0)
                            {
                                // Maps each stage node to a drop-down item that carries its id and
                                // name.
                                List<ComboxItemModel> list = NetPadCategoryRoot?.childrens?.Select(p => new ComboxItemModel { Id = p.id, Name = p.name })?.ToList();
                                // GradeList is refilled in place with the same List instance, so
                                // its setter does not run here.
                                GradeList.Clear();
                                for (int i = 0; i < list.Count; i++)
                                {
                                    // Orders the stages: primary first, junior middle right after
                                    // it, the rest appended in server order. Server order [senior,
                                    // junior, primary] traces to [senior], then [junior, senior]
                                    // (primary not yet present, so IndexOf gives -1 and the insert
                                    // is at 0), then [primary, junior, senior].
                                    if (list[i].Name.Equals("小学"))
                                    {
                                        GradeList.Insert(0, list[i]);
                                    }
                                    else if (list[i].Name.Equals("初中"))
                                    {
                                        var firstItem = GradeList.FirstOrDefault(p => p.Name.Equals("小学"));
                                        var firstIndex = GradeList.IndexOf(firstItem);
                                        GradeList.Insert(firstIndex + 1, list[i]);
                                    }
                                    else
                                    {
                                        GradeList.Add(list[i]);
                                    }
                                }
                                //默认显示选择第一个阶段
                                CurrentGradeModel = GradeList[0];
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log(ex.Message);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // The error is only written to the console after the expired-code check. The
                    // tree and stage list keep their previous contents.
                    CodePastDue(response.Data);
                    Console.WriteLine(ex.Message);
                }
            }, null);
        }

        /// <summary>
        /// 根据id查询画板资源数据
        /// </summary>
        /// <param name="id"></param>
        private void LoadNetPadResourceByCategoryId(string id)
        {
            // Works like LoadMyNetPadResource but for one category. Its results are not cached.
            SetLoadString();
            HttpHelper.Get(HttpParam.GetNetPadCategoryURL(id, PageSize, PageNo), isPlay: false, isRefresh: false, (string st, ResponseModel model) =>
            {
                try
                {
                    var netData = model.GetData<RootNetPadData>();
                    if (netData != null && netData.response.content.data != null)
                    {
                        // Stale-response guard. If the user went back to own boards while this
                        // request was in flight, the category page is dropped. Setting IsMyNetPad
                        // true also resets paging if the value changed.
                        if (CurrentCategory == null)
                        {
                            IsMyNetPad =true;
                            return;
                        }
                        NetPadExtsList.Clear();
                        TotalPage = netData.response.content.last_page;
                        foreach (var item in netData.response.content.data)
                        {
                            this.NetPadExtsList.Add(item);
                        }
                        // This is normally already false from the CurrentCategory setter, so its
                        // paging reset does not run here.
                        IsMyNetPad = false;
                        SetLoadFinishString();
                    }
                }
                catch (Exception ex)
                {
                    SetLoadFailString();
                    NetPadExtsList?.Clear();
                    LogHelper.Log(ex);
                    CodePastDue(model.data);
                }
            },
            (string msg, ResponseModel res) =>
            {
                SetLoadFailString();
                // Same stale guard for failures. The failure text is set before the check, so it
                // shows in either mode.
                if (CurrentCategory == null)
                {
                    IsMyNetPad = true;
                    return;
                }
                MessageText = msg;
                NetPadExtsList.Clear();
            });
        }

        /// <summary>
        /// 重试
        /// </summary>
        private void OnRetry()
        {
            // Reloads the tree (skipped when already present) and then resends the list request
            // for the current mode at the current PageNo. In category mode currentCategory must
            // not be null.
            LoadNetPadCategoryData();
            if (IsMyNetPad)
            {
                LoadMyNetPadResource();
            }
            else
            {
                LoadNetPadResourceByCategoryId(currentCategory.id);
            }
        }

        /// <summary>
        /// 设置加载提示文本
        /// </summary>
        private void SetLoadString()
        {
            // A non-empty MsgText makes IsLoading true, which hides the pager.
            MsgText = "加载中...";
            IsShowRetry = false;
        }

        /// <summary>
        /// 加载失败后的语句
        /// </summary>
        private void SetLoadFailString()
        {
            // This text is non-empty too, so IsLoading stays true after a failure and the pager
            // stays hidden while the retry button shows.
            MsgText = "加载失败，请检查网络后";
            IsShowRetry = true;
        }

        /// <summary>
        /// 设置加载完成后的提示文本
        /// </summary>
        private void SetLoadFinishString()
        {
            // Null MsgText turns IsLoading false, so the pager can appear when TotalPage is above
            // 1.
            MsgText = null;
            IsShowRetry = false;
        }

        /// <summary>
        /// 集合更改事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetPadExtsList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Runs on every add, remove and clear, hiding the list area whenever the collection is
            // empty.
            IsShowNetPadList = NetPadExtsList?.Count > 0;
        }

        /// <summary>
        /// 新建画板按钮 事件处理函数
        /// </summary>
        private void NewAddNetPadBtnEvent()
        {
            // Does nothing once the dialog is closed, so repeated command calls cannot open the
            // board dialog twice.
            if(!IsShow)
            {
                return;
            }
            // Closes this dialog before opening the board dialog with no board passed in.
            IsShow = false;
            //新建
            NetPadOpenDialogManager.Instance.Show(null, false);
        }

        /// <summary>
        ///  插入画板按钮 事件处理函数
        /// </summary>
        /// <param name="id"></param>
        private void InsertNetPadBtnEvent(int id)
        {
            try
            {
                // When nothing is selected in the list, or the selected row is another board,
                // the row is found by the board id from the command.
                if (SelectedNetPadIndex < 0 || NetPadExtsList[SelectedNetPadIndex].id != id)
                {
                    var temp = NetPadExtsList.FirstOrDefault(p => p.id == id);
                    // If the id is not in the list, IndexOf returns -1 and the indexer below
                    // throws ArgumentOutOfRangeException, which the catch writes to the console.
                    SelectedNetPadIndex = NetPadExtsList.IndexOf(temp);
                }
                // target is captured here, so later changes to the list or the selection do not
                // change which board the download callback inserts.
                NetPadExtStyle target = NetPadExtsList[SelectedNetPadIndex];
                if (target != null)
                {
                    //下载文件
                    HttpDownloadHelper.DownloadFileToPresentation(target.thumbnail_url, (string name, bool ifSuccess) =>
                    {
                        // On a failed download nothing is inserted and the dialog stays open. On
                        // success the local thumbnail path is stored on the board object before
                        // the shape is built from it.
                        if (ifSuccess)
                        {
                            target.thumbnail_local_path = name;
                            ShapesEditParams.PrepareEditorVM.AddNewShape(NetPadShapeManager.GetNetPadShape(target));
                            IsShow = false;
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// 删除按钮 事件处理函数
        /// </summary>
        /// <param name="id"></param>
        private void OnDeleteEvent(int id)
        {
            // Selects the row by board id. An unknown id gives index -1, and the confirmation is
            // not shown.
            var target = NetPadExtsList.FirstOrDefault(p => p.id == id);
            SelectedNetPadIndex = NetPadExtsList.IndexOf(target);
            if (SelectedNetPadIndex > -1 && SelectedNetPadIndex < NetPadExtsList.Count)
            {
                //删除
                DeleteIsShow = true;
            }
        }

        /// <summary>
        /// 确认删除 发起删除网络请求
        /// </summary>
        private void ToDeleteNetPad()
        {
            // Relies on SelectedNetPadIndex from OnDeleteEvent. An index outside the list throws
            // here, before any request is made.
            NetPadExtStyle target = NetPadExtsList[SelectedNetPadIndex];
            if (target != null)
            {
                //删除
                HttpRquestHelper.Delete(HttpParam.GetDeleteNetPadURL(target.id), (HttpRquestHelper.HttpResponseData response) =>
                {
                    try
                    {
                        var result = JSON.ToObject<DeleteNetpadRoot>(response.Data);
                        // Only this exact success text counts. Any other content leaves the
                        // confirmation open and sets no message.
                        if (result.response.content == "成功")
                        {
                            DeleteIsShow = false;
                            MessageText = "删除成功";
                            // After a delete the list shown, "my boards" or the chosen category,
                            // is reloaded from the server at the current page.
                            if (IsMyNetPad)
                            {
                                LoadMyNetPadResource();
                            }
                            else
                            {
                                LoadNetPadResourceByCategoryId(currentCategory.id);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A parse failure is checked for an expired board code and logged, with no
                        // message to the user.
                        CodePastDue(response.Data);
                        LogHelper.Log(ex);
                    }
                }, (HttpRquestHelper.HttpResponseData response) =>
                {
                    // A transport failure only sets the message. The confirmation stays open and
                    // the list is not reloaded.
                    MessageText = "删除失败";
                }, HttpParam.DeleteNetPadById(target.id.ToString()));
            }
            else
            {
                // This branch runs only when the selected row holds a null entry.
                Console.WriteLine("删除失败，未选中任何画板数据");
                MessageText = "删除失败，未选中任何画板数据";
            }
        }

        /// <summary>
        /// 打开选中的画板
        /// </summary>
        private void OnOpen()
        {
            // Ignores double clicks that arrive after the dialog has closed.
            if(!IsShow)
            {
                return;
            }
            IsShow = false;
            // SelectedNetPadIndex must point into the list. The board object itself is handed to
            // the open dialog.
            NetPadOpenDialogManager.Instance.Show(NetPadExtsList[SelectedNetPadIndex], false);
        }

        /// <summary>
        /// 修改画板名称 点击 处理鼠标事件
        /// </summary>
        private void OnSingleClick()
        {
            // A click completes a double click only when it is on the same row as the previous
            // click and its timestamp is greater but less than 300 apart. With clicks at 1000 and
            // 1200 on row 2, the difference is 200, so the board opens. With clicks at 1000 and
            // 1400, the second click becomes the new first click.
            long nowTime = TimeHelper.GetTimeStamp();
            if (nowTime - lastClickTime > 0 && nowTime - lastClickTime < 300 && lastIndex == SelectedNetPadIndex)
            {
                // Resets both markers so a third quick click starts a new pair instead of opening
                // again.
                lastIndex = -1;
                lastClickTime = 0;
                OnOpen();
            }
            else
            {
                lastClickTime = nowTime;
                lastIndex = SelectedNetPadIndex;
            }
        }

        /// <summary>
        /// 点击目录树某项
        /// </summary>
        /// <param name="item"></param>
        private void OnClickTreeItem(object item)
        {
            // Items that are not NetPadCategory are ignored.
            NetPadCategory data = item as NetPadCategory;
            if (data != null)
            {
                // Only a leaf, with an empty or null childrens, is loaded as a category; a node
                // with children just toggles its expansion.
                if (data.childrens == null || data.childrens.Count == 0)
                {
                    // The CurrentCategory setter loads the leaf. Clicking the leaf that is already
                    // current does nothing, because the setter acts only on change.
                    CurrentCategory = data;
                }
                else
                {
                    data.IsExpanded = !data.IsExpanded;
                }
            }
        }

        /// <summary>
        /// 递归根据id查询对象
        /// </summary>
        /// <param name="list"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private NetPadCategory findItemById(List<NetPadCategory> list, string id)
        {
            // A null or empty list ends this branch with null.
            if (list == null || list.Count == 0)
            {
                return null;
            }
            // Searches level by level. It checks the whole current level first, then descends into
            // each child list in order and returns the first match found, or null.
            NetPadCategory temp = list.FirstOrDefault(p => p.id == id);
            if(temp == null)
            {
                foreach (var item in list)
                {
                    if (item.childrens?.Count > 0)
                    {
                        temp = findItemById(item.childrens, id);
                        if (temp != null)
                        {
                            break;
                        }
                    }

                }
            }
            return temp;
        }

        /// <summary>
        /// 我的画板
        /// </summary>
        private void OnMyNetpad()
        {
            // The order matters here. InitDataByDB runs while IsMyNetPad may still be false, so
            // coming from a category, the cache replaces the category list rather than merging
            // into it.
            CurrentTitle = "我的画板";
            InitDataByDB();
            ResetTreeState(CategoryTreeList);
            // IsMyNetPad and CurrentCategory must be set before the request, because its callback
            // discards the page when a category is set or the mode is not own boards.
            IsMyNetPad = true;
            //默认显示我的画板数据源
            CurrentCategory = null;
            LoadMyNetPadResource();
        }
    
        /// <summary>
        /// 当前画板目录
        /// </summary>
        public NetPadCategory CurrentCategory
        {
            get
            {
                return currentCategory;
            }
            set
            {
                // Setting null or a node with children only stores the value. Only a leaf starts a
                // load.
                if (currentCategory != value)
                {
                    currentCategory = value;
                    if (currentCategory != null)
                    {
                        if (currentCategory.childrens == null || currentCategory.childrens.Count == 0)
                        {
                            // Choosing a category leaves "my boards" at once, so retry, paging and
                            // delete reload this category even before it has loaded.
                            IsMyNetPad = false;
                            // Writes the backing fields so the PageNo setter does not fire an
                            // extra request for the old mode. No change notification is raised for
                            // these fields.
                            totalPage = 0;
                            pageNo = 1;
                            //查询画板列表数据
                            CurrentTitle = currentCategory.name;
                            LoadNetPadResourceByCategoryId(currentCategory.id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 画板资源列表集合
        /// </summary>
        public ObservableCollection<NetPadExtStyle> NetPadExtsList
        {
            get
            {
                return netPadExtsList;
            }
            set
            {
                // Setting a new collection raises the notification, but the CollectionChanged
                // handler stays on the old object.
                if (netPadExtsList != value)
                {
                    netPadExtsList = value;
                    RaisePropertyChanged("NetPadExtsList");
                }
            }
        }

        /// <summary>
        /// 目录树根节点
        /// </summary>
        public NetPadCategory NetPadCategoryRoot
        {
            // Assigned only from the category response. It stays null until the first tree load
            // succeeds.
            get;
            private set;
        }

        /// <summary>
        /// 目录树数据集合
        /// </summary>
        public List<NetPadCategory> CategoryTreeList
        {
            get
            {
                return categoryTreeList;
            }
            set
            {
                if (categoryTreeList != value)
                {
                    categoryTreeList = value;
                    RaisePropertyChanged("CategoryTreeList");
                }
            }
        }

        /// <summary>
        /// 当前选中的画板资源对象的索引值
        /// </summary>
        public int SelectedNetPadIndex
        {
            get
            {
                return selectedNetPadIndex;
            }
            set
            {
                // -1 means no row, which OnDeleteEvent and InsertNetPadBtnEvent produce when an id
                // is not found.
                if (selectedNetPadIndex != value)
                {
                    selectedNetPadIndex = value;
                    RaisePropertyChanged("SelectedNetPadIndex");
                }
            }
        }

        /// <summary>
        /// 阶段下拉框数据集合
        /// </summary>
        public List<ComboxItemModel> GradeList
        {
            get
            {
                return gradeList;
            }
            set
            {
                if (gradeList != value)
                {
                    gradeList = value;
                    RaisePropertyChanged("GradeList");
                }
            }
        }

        /// <summary>
        /// 阶段下拉框当前选择的数据
        /// </summary>
        public ComboxItemModel CurrentGradeModel
        {
            get
            {
                return currentGradeModel;
            }
            set
            {
                if (currentGradeModel != value)
                {
                    currentGradeModel = value;
                    RaisePropertyChanged("CurrentGradeModel");
                    // Finds the stage node by the item's Id. The tree shown is the children of
                    // that stage's first child, two levels below the stage.
                    var temp = NetPadCategoryRoot?.childrens?.FirstOrDefault(p => p.id == currentGradeModel.Id);
                    // If the stage has no children, CategoryTreeList keeps its previous value.
                    if (temp != null && temp.childrens?.Count > 0)
                    {
                        CategoryTreeList = temp.childrens?[0].childrens;
                        CategoryTreeList.ForEach(p =>
                        {
                            // Marks each top-level node of the visible tree as a root.
                            p.is_root = true;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// 是否删除弹窗显示
        /// </summary>
        public bool DeleteIsShow
        {
            get
            {
                return deleteIsShow;
            }
            set
            {
                // Raises the notification on every assignment, even when the value is unchanged.
                deleteIsShow = value;
                RaisePropertyChanged("DeleteIsShow");
            }
        }

        /// <summary>
        /// 是否删除弹窗
        /// </summary>
        public bool? DeleteIsOk
        {
            get
            {
                return deleteIsOk;
            }
            set
            {
                // Acts only on a change of value, so DeleteIsOk must return to false or null
                // between confirmations for a second delete to send its request.
                if (deleteIsOk != value)
                {
                    deleteIsOk = value;
                    RaisePropertyChanged("DeleteIsOk");
                    if (deleteIsOk == true)
                    {
                        ToDeleteNetPad();
                    }
                }
            }
        }

        /// <summary>
        /// 画板弹窗显示提示文本
        /// </summary>
        public string MessageText
        {
            get
            {
                return messageText;
            }
            set
            {
                // Notifies even for the same text, so an identical message can be shown again.
                // MessageIsShow is true exactly when the text is non-empty.
                messageText = value;
                RaisePropertyChanged("MessageText");
                MessageIsShow = !string.IsNullOrEmpty(messageText);
            }
        }

        /// <summary>
        ///  画板弹窗显示提示文本 是否显示
        /// </summary>
        public bool MessageIsShow
        {
            get
            {
                return messageIsShow;
            }
            set
            {
                messageIsShow = value;
                RaisePropertyChanged("MessageIsShow");
            }
        }

        /// <summary>
        /// 是否显示
        /// </summary>
        public bool IsShow
        {
            get
            {
                return isShow;
            }
            set
            {
                // Every assignment notifies and also raises IsShowChangedEvent, even when the
                // value is unchanged.
                isShow = value;
                RaisePropertyChanged("IsShow");
                IsShowChangedEvent?.Invoke();
            }
        }

        /// <summary>
        /// 是否显示画板资源列表
        /// </summary>
        public bool IsShowNetPadList
        {
            get
            {
                return isShowNetPadList;
            }
            set
            {
                isShowNetPadList = value;
                RaisePropertyChanged("IsShowNetPadList");
            }
        }

        /// <summary>
        /// 是否为我的画板 true：我的画板 false：其他画板
        /// </summary>
        public bool IsMyNetPad
        {
            get
            {
                return isMyNetPad;
            }
            set
            {
                // Switching modes resets paging through the fields, not PageNo, so no request
                // starts. Callers must load the new mode themselves.
                if (isMyNetPad != value)
                {
                    isMyNetPad = value;
                    RaisePropertyChanged("IsMyNetPad");

                    totalPage = 0;
                    pageNo = 1;
                }
            }
        }

        /// <summary>
        /// 当前标题
        /// </summary>
        public string CurrentTitle
        {
            get
            {
                return currentTitle;
            }
            set
            {
                if (currentTitle != value)
                {
                    currentTitle = value;
                    RaisePropertyChanged("CurrentTitle");
                }
            }
        }

        /// <summary>
        /// 总页数
        /// </summary>
        public int TotalPage
        {
            get { return totalPage; }
            set
            {
                if (totalPage != value)
                {
                    // IsShowPage depends on TotalPage, so its notification is raised as well.
                    totalPage = value;
                    RaisePropertyChanged("TotalPage");
                    RaisePropertyChanged("IsShowPage");
                }
            }
        }
        /// <summary>
        /// 当前页
        /// </summary>
        public int PageNo
        {
            get { return pageNo; }
            set
            {
                // Any page change reloads the current mode. Going from page 1 to 2 in own-boards
                // mode requests own boards with PageNo 2 and PageSize 10. In category mode
                // currentCategory must not be null.
                if (pageNo != value)
                {
                    pageNo = value;
                    RaisePropertyChanged("PageNo");
                    if (IsMyNetPad)
                    {
                        LoadMyNetPadResource();
                    }
                    else
                    {
                        LoadNetPadResourceByCategoryId(currentCategory.id);
                    }
                }
            }
        }

        /// <summary>
        /// 每页条数
        /// </summary>
        public int PageSize
        {
            get
            {
                return PAGE_SIZE;
            }
        }

        /// <summary>
        /// 缓存本地资源  的key
        /// </summary>
        public string DBNetPadKey
        {
            // The key is the fixed prefix followed by the logged-in user's id, so each user's
            // cached list is stored separately.
            get
            {
                //拼接id 数据隔离
                return $"{DB_NETPAD_KEY}{UserInfo.User.user_id}";
            }
        }

        /// <summary>
        /// 提示文本
        /// </summary>
        public string MsgText
        {
            get
            {
                return msgText;
            }
            set
            {
                if (msgText != value)
                {
                    // IsLoading and IsShowPage are derived from MsgText, so their notifications
                    // are raised with it.
                    msgText = value;
                    RaisePropertyChanged("MsgText");
                    RaisePropertyChanged("IsLoading");
                    RaisePropertyChanged("IsShowPage");
                }
            }
        }

        /// <summary>
        /// 正在加载
        /// </summary>
        public bool IsLoading
        {
            get
            {
                // True for any non-empty MsgText, including the failure text, not only while a
                // request is in flight.
                return !string.IsNullOrEmpty(MsgText);
            }
        }

        /// <summary>
        /// 是否重试
        /// </summary>
        public bool IsShowRetry
        {
            get
            {
                return isShowRetry;
            }
            set
            {
                if (isShowRetry != value)
                {
                    isShowRetry = value;
                    RaisePropertyChanged("IsShowRetry");
                }
            }
        }

        /// <summary>
        /// 是否显示页码
        /// </summary>
        public bool IsShowPage
        {
            get
            {
                // For example, with TotalPage 3 the pager shows after a finished load but stays
                // hidden while the loading or failure text is set.
                return !IsLoading && TotalPage > 1;
            }
        }

        /// <summary>
        /// 是否删除
        /// </summary>
        public RelayCommand<int> OnDeleteCommand
        {
            get
            {
                if (onDeleteCommand == null)
                {
                    // Each command is created on first access and cached in its field, so bindings
                    // always receive the same instance.
                    onDeleteCommand = new RelayCommand<int>((int id) =>
                    {
                        OnDeleteEvent(id);
                    });
                }
                return onDeleteCommand;
            }
        }

        /// <summary>
        /// 插入画板
        /// </summary>
        public RelayCommand<int> InsertCommand
        {
            get
            {
                if (insertNetPadBtn == null)
                {
                    insertNetPadBtn = new RelayCommand<int>((int id) =>
                    {
                        InsertNetPadBtnEvent(id);
                    });
                }
                return insertNetPadBtn;
            }
        }

        /// <summary>
        /// 新建画板
        /// </summary>
        public RelayCommand NewAddCommand
        {
            get
            {
                if (newAddNetPadBtn == null)
                {
                    newAddNetPadBtn = new RelayCommand(NewAddNetPadBtnEvent);
                }
                return newAddNetPadBtn;
            }
        }

        /// <summary>
        /// 双击修改数据 单击处理鼠标事件
        /// </summary>
        public RelayCommand SingleClickCommand
        {
            get
            {
                if (singleClickCommand == null)
                {
                    singleClickCommand = new RelayCommand(OnSingleClick);
                }
                return singleClickCommand;
            }
        }

        /// <summary>
        /// 点击目录树某项
        /// </summary>
        public RelayCommand<object> ClickTreeItemCommand
        {
            get
            {
                if (clickTreeItemCommand == null)
                {
                    clickTreeItemCommand = new RelayCommand<object>(OnClickTreeItem);
                }
                return clickTreeItemCommand;
            }
        }
        /// <summary>
        /// 我的画板
        /// </summary>
        public RelayCommand MyNetpadCommand
        {
            get
            {
                if (myNetpadCommand == null)
                {
                    myNetpadCommand = new RelayCommand(OnMyNetpad);
                }
                return myNetpadCommand;
            }
        }

        /// <summary>
        /// 处理重试
        /// </summary>
        public RelayCommand RetryCommand
        {
            get
            {
                if (retryCommand == null)
                {
                    retryCommand = new RelayCommand(OnRetry);
                }
                return retryCommand;
            }
        }

        
    }
}
