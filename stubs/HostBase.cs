// Stand-in for the whiteboard host program that loads the plug-in: its message and view model base types.
using DalviTraTools;
using GalaSoft.MvvmLight;
using System.Collections.Generic;

namespace DalviTra
{
    public delegate void IsShowChangedDelegate();

    /// <summary>
    /// A message of the host's messenger: its id and what it carries.
    /// </summary>
    public class MsgBase
    {
        public object msgId;
        public object data;
    }

    public enum LoginEvents
    {
        SetUserInfoSucceed,
        ReLogin
    }

    public enum SubjectSolutionEvents
    {
        LoadSolutionSucceed
    }

    /// <summary>
    /// Base of the host's view models: registered ids are handed to ProcessEvent.
    /// </summary>
    public class BaseVM : ViewModelBase
    {
        public void Register(List<object> ids)
        {
            foreach (object id in ids)
            {
                MessengerHelper.Register(this, id, ProcessEvent);
            }
        }

        public virtual void ProcessEvent(MsgBase msg)
        {
        }

        public virtual void LoadData()
        {
        }
    }

    /// <summary>
    /// A solution panel the host shows beside the editor.
    /// </summary>
    public interface ISolutionVM
    {
        IsShowChangedDelegate IsShowChangedEvent { get; set; }
        void Show();
    }

    /// <summary>
    /// A dialog the host lays over the editor while IsShow is true.
    /// </summary>
    public interface IShapeOpenDialogVM
    {
        bool IsShow { get; set; }
        IsShowChangedDelegate IsShowChangedEvent { get; set; }
        bool IfOnlyCoverCenterEditor { get; }
    }
}
