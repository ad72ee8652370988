// Stand-in for MediaPortal's user actions: the action types the plugin and the example use.
namespace MediaPortal.GUI.Library
{
    public class Action
    {
        public enum ActionType
        {
            ACTION_INVALID,
            ACTION_MOVE_UP,
            ACTION_MOVE_DOWN,
            /// <summary>
            /// Only the action types used here are declared; MediaPortal's ActionType declares many
            /// more.
            /// </summary>
            ACTION_SELECT_ITEM,
            ACTION_PREVIOUS_MENU,
            ACTION_KEY_PRESSED
        }

        public ActionType wID;
        public Key m_key;

        public Action(ActionType type)
        {
            wID = type;
        }

        public Action(Key key, ActionType type)
        {
            m_key = key;
            wID = type;
        }
    }

    public class Key
    {
        public int KeyChar;

        public Key(int keyChar)
        {
            KeyChar = keyChar;
        }
    }
}
