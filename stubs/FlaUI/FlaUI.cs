// Plain stand-in for FlaUI (UIA3 wrapper over Windows UI Automation): no desktop is behind it, so an element
// looked up has an empty name, empty bounds, the default control type and no children or siblings.
using System;
using System.Drawing;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;

namespace FlaUI.Core.Definitions
{
    public enum ControlType
    {
        Unknown,
        Button,
        Label,
        Edit,
        Document,
        Window,
        Tab
    }
}

namespace FlaUI.Core.AutomationElements
{
    public class AutomationElement
    {
        public AutomationElement()
        {
        }

        public AutomationElement(AutomationElement element)
        {
            Name = element.Name;
            ControlType = element.ControlType;
            BoundingRectangle = element.BoundingRectangle;
        }

        public string Name { get; } = "";
        public ControlType ControlType { get; }
        public Rectangle BoundingRectangle { get; }

        public AutomationElement FindFirstChild()
        {
            return null;
        }

        /// <summary>
        /// Does nothing here; FlaUI clicks the mouse at the element's clickable point.
        /// </summary>
        public void Click()
        {
        }
    }

    public class Button : AutomationElement
    {
        public Button(AutomationElement element) : base(element) { }

        /// <summary>
        /// Does nothing here; FlaUI calls the element's UI Automation Invoke pattern.
        /// </summary>
        public void Invoke()
        {
        }
    }

    public class Label : AutomationElement
    {
        public Label(AutomationElement element) : base(element) { }
    }

    public class TextBox : AutomationElement
    {
        public TextBox(AutomationElement element) : base(element) { }

        /// <summary>
        /// Only holds what was set; FlaUI's TextBox reads and writes the control's own text through
        /// UI Automation.
        /// </summary>
        public string Text { get; set; } = "";
    }

    public class Window : AutomationElement
    {
        public Window(AutomationElement element) : base(element) { }
    }

    public class Tab : AutomationElement
    {
        public Tab(AutomationElement element) : base(element) { }

        public AutomationElement SelectedTabItem { get; }
    }

    public static class AutomationElementExtensions
    {
        public static Button AsButton(this AutomationElement element) => new Button(element);
        public static Label AsLabel(this AutomationElement element) => new Label(element);
        public static TextBox AsTextBox(this AutomationElement element) => new TextBox(element);
        public static Window AsWindow(this AutomationElement element) => new Window(element);
        public static Tab AsTab(this AutomationElement element) => new Tab(element);
    }
}

namespace FlaUI.Core
{
    public class TreeWalker
    {
        public AutomationElement GetNextSibling(AutomationElement element)
        {
            return null;
        }
    }

    public class TreeWalkerFactory
    {
        public TreeWalker GetRawViewWalker()
        {
            return new TreeWalker();
        }
    }
}

namespace FlaUI.UIA3
{
    public class UIA3Automation
    {
        public TreeWalkerFactory TreeWalkerFactory { get; } = new TreeWalkerFactory();

        public AutomationElement FromHandle(IntPtr hwnd)
        {
            return new AutomationElement();
        }

        public AutomationElement FromPoint(Point point)
        {
            return new AutomationElement();
        }
    }
}

namespace FlaUI.UIA3.Converters
{
    public class NativeElement
    {
        public IntPtr CurrentNativeWindowHandle { get; }
    }

    public static class AutomationElementConverter
    {
        public static NativeElement ToNative(this AutomationElement element) => new NativeElement();
    }
}
