// Stand-in for the whiteboard host program that loads the plug-in: its shapes, editor, shape
// manager contracts, and the window helpers of its tools.
using DalviTra;
using DalviTraModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DalviTraModel
{
    public enum ShapeType
    {
        NetPadShape
    }

    public class ShapeStyle
    {
        public double x, y, width, height;

        public void SetRect(double x, double y, double width, double height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class Shape
    {
        public ShapeType shapeType;
        public int id;
        public ShapeStyle shapeStyle = new ShapeStyle();
        /// <summary>
        /// The data of the plug-in that owns the shape type.
        /// </summary>
        public object extensionStyle;

        public static Shape BlankShape(ShapeType type, int id)
        {
            return new Shape { shapeType = type, id = id };
        }
    }

    public interface IShapeBaseVM
    {
        Shape Shape { get; set; }
    }

    public enum RightMenuType
    {
        打开,
        编辑
    }

    public class MultiRightMenuModel
    {
        public static readonly MultiRightMenuModel Open = new MultiRightMenuModel();
        public static readonly MultiRightMenuModel Edit = new MultiRightMenuModel();
    }

    public interface IShapeManager
    {
        ShapeType ShapeType { get; }
        List<string> GetUsedResources(Shape shape);
        IShapeBaseVM CreateShapeVM();
        UserControl CreateShapeView();
    }

    public interface IShapeRightMenu
    {
        List<MultiRightMenuModel> GetMenuList(IShapeBaseVM vm);
        void ExcuteMenu(IShapeBaseVM vm, RightMenuType type);
    }

    public interface IShapeSolution
    {
        ISolutionVM GetSolutionVM(string name);
        UserControl GetSolutionView(string name);
    }

    public interface IShapeOpenDialog
    {
        List<IShapeOpenDialogVM> GetShapeOpenDialogVMs();
        UserControl GetShapeOpenDialogView(IShapeOpenDialogVM vm);
    }
}

namespace DalviTra
{
    public static class ShapesEditParams
    {
        public static EditorVM PrepareEditorVM { get; } = new EditorVM();
    }

    /// <summary>
    /// The editor keeps the shapes of the open slide.
    /// </summary>
    public class EditorVM
    {
        public List<Shape> Shapes { get; } = new List<Shape>();

        public void AddNewShape(Shape shape)
        {
            Shapes.Add(shape);
        }
    }

    public static class AlertViewCheckManager
    {
        /// <summary>
        /// The host hides its browser windows under the dialog; the stand-in browser needs nothing.
        /// </summary>
        public static void CheckWithCefHide(UserControl view)
        {
        }
    }
}

namespace DalviTra.Model
{
    public class ComboxItemModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}

namespace DalviTraTools
{
    public static class DispatcherHelper
    {
        public static void BeginInvoke(Action action)
        {
            Application.Current.Dispatcher.BeginInvoke(action);
        }
    }

    public static class CommonUtils
    {
        /// <summary>
        /// The host opens its own browser window; the stand-in logs the address.
        /// </summary>
        public static void OpenDalviTraBrowser(string url)
        {
            LogHelper.Log("打开浏览器: " + url);
        }
    }
}
