/*
 * Holds one state report as three settable ints and formats it for display, using the CallbackID
 * name of its type.
 */
namespace VelriFen.RemoteControl
{
    public class DRAirliteMessage
    {
        int _stateType = 0;
        public int StateType
        {
            get { return _stateType; }
            set { _stateType = value; }
        }

        int _id = 0;
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        int _state = 0;
        public int State
        {
            get { return _state; }
            set { _state = value; }
        }


        public DRAirliteMessage(int stateType, int id, int state)
        {
            _stateType = stateType;
            _id = id;
            _state = state;
        }

        public override string ToString()
        {
            // For example, (97, 2, 1) gives "STATE_CUE.2 = 1", and a type with no CallbackID
            // member, such as 5, prints as its number.
            return string.Format("{0}.{1} = {2}", (DRAirlite.CallbackID)_stateType, _id, _state);
        }

    }
}
