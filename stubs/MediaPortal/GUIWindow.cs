// Stand-in for MediaPortal's window base: the members the plugin calls, written from those calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace MediaPortal.GUI.Library
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SkinControlAttribute : Attribute
    {
        public SkinControlAttribute(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }
    }

    public class GUIWindow
    {
        public enum Window
        {
            WINDOW_HOME = 0,
            WINDOW_VIRTUAL_KEYBOARD = 1,
            WINDOW_FULLSCREEN_VIDEO = 2,
            WINDOW_DIALOG_MENU = 3,
            WINDOW_DIALOG_NOTIFY = 4
        }

        private int _windowId = -1;
        private readonly List<GUIControl> _controls = new List<GUIControl>();

        public virtual int GetID
        {
            get { return _windowId; }
            set { _windowId = value; }
        }

        public virtual bool Init()
        {
            return true;
        }

        public virtual void DeInit()
        {
        }

        internal List<GUIControl> Controls
        {
            get { return _controls; }
        }

        public GUIControl GetControl(int controlId)
        {
            return _controls.Find(c => c.GetID == controlId);
        }

        /// <summary>
        /// Reads the skin file (backslashes are Windows separators), creates its controls by type
        /// and id, and fills the fields marked with SkinControlAttribute.
        /// </summary>
        public bool Load(string skinFileName)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(skinFileName.Replace('\\', Path.DirectorySeparatorChar));
            }
            catch (Exception e)
            {
                Log.Error("Unable to load skin {0}: {1}", skinFileName, e.Message);
                return false;
            }

            _controls.Clear();
            foreach (XmlNode node in doc.SelectNodes("/window/controls/control"))
            {
                GUIControl control;
                switch (node.SelectSingleNode("type").InnerText)
                {
                    case "button": control = new GUIButtonControl(); break;
                    case "sortbutton": control = new GUISortButtonControl(); break;
                    case "listcontrol": control = new GUIListControl(); break;
                    case "facadeview": control = new GUIFacadeControl(); break;
                    // Any control type other than these four is skipped here; MediaPortal builds
                    // many more kinds of control from a skin.
                    default: continue;
                }
                control.GetID = int.Parse(node.SelectSingleNode("id").InnerText);
                XmlNode label = node.SelectSingleNode("label");
                if (label != null)
                    ((GUIButtonControl)control).Label = label.InnerText;
                _controls.Add(control);
            }

            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (SkinControlAttribute attribute in field.GetCustomAttributes(typeof(SkinControlAttribute), true))
                {
                    GUIControl control = GetControl(attribute.ID);
                    if (field.FieldType.IsInstanceOfType(control))
                        field.SetValue(this, control);
                }
            }
            return true;
        }

        internal void PageLoad()
        {
            OnPageLoad();
        }

        protected virtual void OnPageLoad()
        {
        }

        /// <summary>
        /// Up and down move the selection in the focused list (from a button they give the focus
        /// back to the visible list); select clicks the focused control.
        /// </summary>
        public virtual void OnAction(Action action)
        {
            GUIControl focused = _controls.Find(c => c.Focus);
            // Only up, down and select are handled here; every other action, Back included, does
            // nothing in this base class, unlike MediaPortal's window.
            switch (action.wID)
            {
                case Action.ActionType.ACTION_MOVE_UP:
                case Action.ActionType.ACTION_MOVE_DOWN:
                    GUIListControl list = focused as GUIListControl;
                    if (list != null)
                    {
                        list.MoveSelection(action.wID == Action.ActionType.ACTION_MOVE_DOWN ? 1 : -1);
                    }
                    else
                    {
                        list = (GUIListControl)_controls.Find(c => c is GUIListControl && c.Visible);
                        if (list != null)
                            GUIControl.FocusControl(GetID, list.GetID);
                    }
                    break;
                case Action.ActionType.ACTION_SELECT_ITEM:
                    if (focused != null)
                        OnClicked(focused.GetID, focused, action.wID);
                    break;
            }
        }

        protected virtual void OnClicked(int controlId, GUIControl control, Action.ActionType actionType)
        {
        }
    }
}
