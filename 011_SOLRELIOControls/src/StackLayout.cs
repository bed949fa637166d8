/*
 * Builds a WPF stack panel from a StackLayoutDefinition and fills it with child controls that the
 * device's control factory creates. Callers set Definition, Device and Controller, then call
 * Initialize, which applies orientation, alignment, size and margin and runs BuildLayout to create
 * one child per included definition. The definition's IncludeIf expression is checked against the
 * device's feature set, and excluded entries become collapsed placeholders. Dispose and Close take
 * the panel off the device again.
 */
using SOLRELIO.Common;
using DPI.Localization;
using SOLRELIO.Network;
using SOLRELIO.UI;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;

namespace SOLRELIO.Controls
{
    public class StackLayout : System.Windows.Controls.StackPanel, IControl, IDisposable, IContainerControl, IControlEx, ILocalizable
    {
        public bool _Enabled = false;
        public bool _Visible = false;

        public IDPIContainer Container { get; set; }
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public IDevice Device { get; set; }

        #region Properties
        /// <summary>
        /// Enabled and Visible can be set from any thread: off the UI thread the assignment is
        /// marshalled through Dispatcher.Invoke, which blocks until the UI thread has applied it.
        /// </summary>
        public bool Enabled
        {
            get { return _Enabled; }
            set
            { 
                if(!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        _Enabled = value;
                        this.IsEnabled = value;
                    }));

                    return;
                }

                _Enabled = value;
                this.IsEnabled = value;
            }
        }

        public bool Visible
        {
            get { return _Visible; }
            set 
            {
                _Visible = value;

                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        _Visible = value;
                        this.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }));

                    return;
                }

                _Visible = value;
                this.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        public ControlCollection ControlList { get; set; }
        #endregion

        /// <summary>
        /// ControlList is created here so Dispose always has a collection to release.
        /// </summary>
        public StackLayout()
        {
            ControlList = new ControlCollection();
            this.SizeChanged += new SizeChangedEventHandler(StackLayout_SizeChanged);

            ScrollViewer scrollViewer = new ScrollViewer();
            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        void StackLayout_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!e.NewSize.IsEmpty)
            {
                double actHeight = this.ActualHeight;

            }  
        }
            
        /// <summary>
        /// Needs Definition and Device to be set first, since BuildLayout registers with Device. If
        /// Definition is not a StackLayoutDefinition, the method returns at once and the panel
        /// keeps its WPF defaults.
        /// </summary>
        public void Initialize()
        {
            StackLayoutDefinition controlDefinition = Definition as StackLayoutDefinition;
            if (controlDefinition == null)
                return;

            // The orientation test ignores case, so "Horizontal" and "HORIZONTAL" both count. Null
            // or any other text gives a vertical stack.
            if (controlDefinition.Orientation != null && controlDefinition.Orientation.ToLower() == "horizontal")
            {
                this.Orientation = Orientation.Horizontal;
            }
            else
            {
                this.Orientation = Orientation.Vertical;
            }

            // These alignment strings are matched exactly, with case. Any other value leaves
            // VerticalAlignment as it was, while an unmatched horizontal value falls back to
            // Center.
            if (controlDefinition.VerticalAlignment == "Center")
            {
                this.VerticalAlignment = VerticalAlignment.Center;
            }
            else if (controlDefinition.VerticalAlignment == "Bottom")
            {
                this.VerticalAlignment = VerticalAlignment.Bottom;
            }

            if (controlDefinition.HorizontalAlignment == "Right")
            {
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            }
            else if (controlDefinition.HorizontalAlignment == "Left")
            {
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            }
            else
            {
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            }

            // -1 means "not specified", so the WPF size stays automatic. A WaveOptionSet child in
            // BuildLayout can still replace this Height.
            if (controlDefinition.Height != -1)
            {
                Height = (double)controlDefinition.Height;
            }

            if (controlDefinition.MinWidth != -1)
            {
                MinWidth = (double)controlDefinition.MinWidth;
            }

            if (controlDefinition.Width != -1)
            {
                Width = (double)controlDefinition.Width;
            }

            BuildLayout(controlDefinition);

            // Expects four comma-separated numbers in left, top, right, bottom order, e.g.
            // "5,10,5,0" gives left 5, top 10, right 5, bottom 0. Empty entries are dropped before
            // indexing, so "5,,10,0,0" also yields four values.
            if (!string.IsNullOrWhiteSpace(controlDefinition.Margin))
            {
                string[] margin = controlDefinition.Margin.Split(new string[]{","}, StringSplitOptions.RemoveEmptyEntries);
                Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), 
                    Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));
            }

            // With Continue, Tab moves out of this panel into the next element instead of cycling
            // inside it.
            System.Windows.Input.KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Continue);
            this.IsEnabled = Definition.Enabled;
        }

        /// <summary>
        /// Works through the definitions in order. elementIndex counts each definition, and it is
        /// written into ElementIndex only when the definition has none yet (negative).
        /// </summary>
        private void BuildLayout(LayoutDefinition layout)
        {
            this.Device.RegisterControlWithRule(this);
            int elementIndex = -1;

            foreach (ControlDefinition ctrDef in layout.Children)
            {
                elementIndex++;
                if (ctrDef.ElementIndex < 0)
                {
                    ctrDef.ElementIndex = elementIndex;
                }

                //Resize the control height for WaveOptionSet
                if (ctrDef.TypeOf == "WaveOptionSet" && ctrDef.Children.Count > 0
                    && (string.IsNullOrWhiteSpace(ctrDef.IncludeIf) || Device.IsFeatureSetMatch(ctrDef.IncludeIf)))
                {

                    WaveOptionSetDefinition waveOptionSetDefinition = ctrDef as WaveOptionSetDefinition;
                    if (waveOptionSetDefinition != null && waveOptionSetDefinition.Height != -1)
                    {
                        Height = (double)waveOptionSetDefinition.Height;
                    }

                    foreach (ControlDefinition layoutDefinition in ctrDef.Children)
                    {
                        AddControl(layoutDefinition);
                    }
                }
                else if (!string.IsNullOrWhiteSpace(ctrDef.IncludeIf)
                    && !Device.IsFeatureSetMatch(ctrDef.IncludeIf))
                {
                    UIElement emptyControl = new UIElement(); // Empty place holder
                    emptyControl.Visibility = System.Windows.Visibility.Collapsed;
                    this.Children.Insert(elementIndex, emptyControl);
                }
                else
                {
                    AddControl(ctrDef);
                }
            }
        }

        /// <summary>
        /// The factory receives this panel as the new control's parent. When Scroll is set, the
        /// control is wrapped in a ScrollViewer whose vertical bar is always shown, and the wrapper
        /// is what joins Children.
        /// </summary>
        public void AddControl(ControlDefinition controlDefinition)
        {
            IControl control = Device.ControlFactory.CreateControl(Controller, this, controlDefinition);
            UIElement element = control as UIElement;

            if (controlDefinition.Scroll)
            {
                element = new System.Windows.Controls.ScrollViewer
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Visible,
                    CanContentScroll = true,
                    Content = control
                };
            }
           
            this.Children.Add(element);
        }

        public void RemoveControl(string name)
        {
        }

        /// <summary>
        /// Only takes the panel off the device and keeps its children.
        /// </summary>
        public void Close()
        {
            Device.RemoveControl(this);
        }

        public void OnCultureChanged(string culture)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A false argument does nothing, so only the public Dispose path releases anything. The
        /// handler is unhooked and the children are cleared before the device is detached. Device,
        /// Controller, Container and Definition are then nulled, so any later call that uses them
        /// needs them set again.
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if (!disposable)
                return;

            this.SizeChanged -= StackLayout_SizeChanged;
            if (ControlList != null)
            {
                ControlList.Dispose();
                ControlList = null;
            }

            this.Children.Clear();

            if (Device != null)
            {
                Device.RemoveControl(this);
                Device = null;
            }

            Controller = null;
            Container = null;
            Definition = null;
        }
    }
}
