/*
 * Exposes an object's properties to an editable grid as pairs of name and string value, reading
 * and writing each one through reflection. PropertyControl fills its collection from the target's
 * PropertyNames, then, for elements other than signals, from the element's graphics.
 * PropertyTranslator converts an edited string to the property's type in one of three ways: it
 * calls the type's static Parse, assigns strings directly, or parses one of two enums checked
 * against an upper bound. Every edit marks the canvas as changed.
 */
using System;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace 线路绘图工具
{
    public class PropertyTranslator
    {
        object obj_;
        public String PropertyName
        {
            get;
            set;
        }
        public String PropertyValue
        {
            get
            {
                object obj = GetPropertyInfo().GetValue(obj_);
                return obj == null ? "" : obj.ToString();
            }
            set
            {
                PropertyInfo info = GetPropertyInfo();
                if (info.PropertyType == typeof(int) ||
                    info.PropertyType == typeof(double) ||
                    info.PropertyType == typeof(bool) ||
                    info.PropertyType == typeof(Point) ||
                    info.PropertyType == typeof(Rect))
                {
                    ParsePropertyValue(info, value);
                }
                else if (info.PropertyType == typeof(string))
                {
                    info.SetValue(obj_, value);
                    // Renaming a device moves its label back to the default place for the new
                    // name.
                    if (info.Name.CompareTo("Name") == 0)
                    {
                        if (obj_ is Device)
                        {
                            Device d = obj_ as Device;
                            d.SetDefaultNamePos();
                        }
                    }
                }
                else if (info.PropertyType == typeof(Signal.SignalType))
                {
                    ParseSignalType(info, value);
                }
                else if (info.PropertyType == typeof(Section.DefaultDirection))
                {
                    ParseDefaultDirection(info, value);
                }
                // Set after every edit, including types that no branch handles and parses that
                // failed.
                StationCanvas.IsChanged = true;
            }
        }

        private void ParseDefaultDirection(PropertyInfo info, string value)
        {
            try
            {
                Section.DefaultDirection dir = (Section.DefaultDirection)Enum.Parse(typeof(Section.DefaultDirection), value);
                // Values beyond DirNone are rejected even when Enum.Parse accepts them, including
                // plain numbers.
                if (dir <= Section.DefaultDirection.DirNone)
                {
                    info.SetValue(obj_, dir);
                }
            }
            catch (Exception)
            {
                System.Diagnostics.Debug.Print("ParseDefaultDirection failed");
            }
        }

        private void ParseSignalType(PropertyInfo info, string value)
        {
            try
            {
                Signal.SignalType signalType = (Signal.SignalType)Enum.Parse(typeof(Signal.SignalType), value);
                // Same bound check as ParseDefaultDirection, with L5_黄闪黄 as the highest accepted
                // value.
                if (signalType <= Signal.SignalType.L5_黄闪黄)
                {
                    info.SetValue(obj_, signalType);
                }
            }
            catch (Exception)
            {
                System.Diagnostics.Debug.Print("ParseSignalType failed");
            }
        }

        private void ParsePropertyValue(PropertyInfo info, string value)
        {
            Type t = info.PropertyType;
            // Every public method named Parse is tried in turn. Overloads needing more than one
            // argument throw on invoke and are skipped, so the first one that accepts the single
            // string wins; if every attempt fails, the property keeps its old value.
            MethodInfo[] methodInfos = t.GetMethods();
            foreach (MethodInfo method in methodInfos)
            {
                if (method.Name == "Parse")
                {
                    try
                    {
                        // For a static method, Invoke ignores the target passed in.
                        info.SetValue(obj_, method.Invoke(t, new object[] { value }));
                    }
                    catch (Exception)
                    {
                        System.Diagnostics.Debug.Print("ParsePropertyValue failed, invalid string value");
                        continue;
                    }
                    break;
                }
            }
        }
        public PropertyTranslator(object g, string propName)
        {
            obj_ = g;
            PropertyName = propName;
        }
        PropertyInfo GetPropertyInfo() // get propert info of the object from the name
        {
            Type t = obj_.GetType();
            // Looks up a public property by exact name on the object's runtime type.
            return t.GetProperty(PropertyName);
        }
    }

    public partial class PropertyControl : UserControl
    {
        public ISetProperty Target
        {
            set
            {
                target_ = value;
                // Clearing and refilling the observable collection updates the bound grid without
                // reassigning ItemsSource.
                collection_.Clear();
                foreach (string propName in target_.PropertyNames) // property of the element
                {
                    collection_.Add(new PropertyTranslator(target_, propName));
                }
                if (target_ is GraphicElement) // property of the element's graphics
                {
                    GraphicElement g = target_ as GraphicElement;
                    // Signals list only their own properties, not those of their graphics.
                    if (!(g is Signal))
                    {
                        g.GetProperties(collection_);
                    }
                }
            }
        }

        private ISetProperty target_;
        private ObservableCollection<PropertyTranslator> collection_ = new ObservableCollection<PropertyTranslator>();
        

        public PropertyControl()
        {
            InitializeComponent();
            PropertyGrid.ItemsSource = collection_;
        }

    }
}
