/*
 * Registers the drawing-board shape type with MEF under the IShapeManager contract and supplies
 * its parts: view model and view factories, the solution panel, three open dialogs and the
 * right-click menu. Open and Edit act on the shape's NetPadExtStyle. Open sends the board id over
 * the messenger for the shape views to handle. Edit shows the edit dialog and, when the dialog
 * reports a change, sends UpdateNetPadUrl so the matching view reloads. GetNetPadShape builds a
 * new shape from board data.
 */
using DalviTra.CefSharpWeb;
using DalviTraModel;
using DalviTraTools;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
namespace DalviTra
{
    [Export("IShapeManager", typeof(IShapeManager))]
    public class NetPadShapeManager : IShapeManager, IShapeRightMenu, IShapeSolution, IShapeOpenDialog
    {
        public ShapeType ShapeType => ShapeType.NetPadShape;

        public List<string> GetUsedResources(Shape shape)
        {
            // Only the thumbnail's local path counts as a used resource. The method returns null,
            // not an empty list, when the style is not a board or has no thumbnail.
            NetPadExtStyle ext = shape.extensionStyle as NetPadExtStyle;
            if (ext != null && !string.IsNullOrEmpty(ext.thumbnail_local_path))
            {
                return new List<string>() { ext.thumbnail_local_path };
            }
            return null;
        }

        public IShapeBaseVM CreateShapeVM()
        {
            return new NetPadShapeVM();
        }

        public UserControl CreateShapeView()
        {
            return new NetPadShapeView();
        }

        public ISolutionVM GetSolutionVM(string name)
        {
            // The name is ignored: every call returns the same singleton view model, while
            // GetSolutionView builds a new view on each call.
            return NetPadDialogVM.Instance;
        }
        public UserControl GetSolutionView(string name)
        {
            return new NetPadDialogView();
        }

        public List<IShapeOpenDialogVM> GetShapeOpenDialogVMs()
        {
            // The dialog view models are singletons, which lets GetShapeOpenDialogView match them
            // by reference.
            return new List<IShapeOpenDialogVM>() { NetPadFeedBackViewModel.Instance, NetPadOpenDialogManager.Instance, NetPadResourceDialogVM.Instance };
        }
        public UserControl GetShapeOpenDialogView(IShapeOpenDialogVM vm)
        {
            // Each call returns a new view for a known view model and null for any other.
            if (vm == NetPadFeedBackViewModel.Instance)
            {
                return new NetPadFeedBackView();
            }
            else if (vm == NetPadOpenDialogManager.Instance)
            {
                return new NetPadOpenDialogView();
            }
            else if (vm == NetPadResourceDialogVM.Instance)
            {
                return new NetPadResourceDialogView();
            }
            return null;
        }
        public List<MultiRightMenuModel> GetMenuList(IShapeBaseVM vm)
        {
            return new List<MultiRightMenuModel>()
            {
                MultiRightMenuModel.Open,
                MultiRightMenuModel.Edit
            };
        }
        public void ExcuteMenu(IShapeBaseVM vm, RightMenuType type)
        {
            // Only Edit and Open are handled; any other menu type does nothing.
            switch (type)
            {
                case RightMenuType.编辑:
                    Edit(vm);
                    break;
                case RightMenuType.打开:
                    Open(vm);
                    break;
            }
        }
        private void Open(IShapeBaseVM currentVM)
        {
            NetPadExtStyle netpad = currentVM.Shape.extensionStyle as NetPadExtStyle;
            // Nothing happens unless the user is logged in and the shape carries a board style.
            if (netpad != null && UserInfo.IfLogin)
            {
                MessengerHelper.Send(NetPadEvents.OpenNetPad, netpad.id);
            }
        }
        private void Edit(IShapeBaseVM currentVM)
        {
            NetPadExtStyle CurrentNetPad = currentVM.Shape.extensionStyle as NetPadExtStyle;
            if (CurrentNetPad != null)
            {
                // When the dialog's callback reports isUpdated, the board id is broadcast so that
                // the shape view with that Tag reloads its page.
                NetPadOpenDialogManager.Instance.Show(CurrentNetPad, true, (netPadData, isUpdated) =>
                {
                    if (isUpdated)
                    {
                        MessengerHelper.Send(NetPadEvents.UpdateNetPadUrl, CurrentNetPad.id);
                    }
                });
            }
        }

        public static Shape GetNetPadShape(NetPadExtStyle data)
        {
            Shape shape = Shape.BlankShape(ShapeType.NetPadShape, -1);
            shape.shapeStyle.SetRect(-250, -140, 500, 280);
            // The shape is given the clone returned by CloneUtil.LightClone, not data itself.
            NetPadExtStyle ext = CloneUtil.LightClone(data);
            shape.extensionStyle = ext;
            return shape;
        }
    }
}
