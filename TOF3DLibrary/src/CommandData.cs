namespace TOF3DLibrary
{
    /// <summary>
    /// Defines the details of an individual command to be executed by the command queruing process.
    /// This class abstracts the complexity of sending proper structured commands to an Ethernet-connected TOF sensor.
    /// </summary>
    public class CommandData
    {
        //---------------------
        // Private Members

        private CommandOp _cmdOp;
        /// <summary>
        /// Set only by the response constructor or the CmdObj setter.
        /// </summary>
        private CommandObj _cmdObj;
        /// <summary>
        /// Set only by the request constructor, and read-only afterwards.
        /// </summary>
        private CInput _cmdInput;
        /// <summary>
        /// Starts empty so CmdRst is never null unless null is assigned or passed in.
        /// </summary>
        private string _cmdRst = "";

        //---------------------
        // Public Methods

        /// <summary>
        /// Class constructor to build commands return strings
        /// </summary>
        /// <param name="op">The application operation.</param>
        /// <param name="obj">The SET986x object of the operation</param>
        /// <param name="rstStr">The string returned from the sensor for this request.</param>
        public CommandData(CommandOp op, CommandObj obj, string rstStr)
        {

            // This constructor leaves _cmdInput null.
            _cmdOp = op;
            _cmdObj = obj;

            _cmdRst = rstStr;
        }

        /// <summary>
        /// Class constructor to build 8-bit commands of CInput from user calls
        /// </summary>
        /// <param name="op">The application operation.</param>
        /// <param name="input">CInput object of user input.</param>
        public CommandData(CommandOp op, CInput input = null)
        {

            // This constructor leaves _cmdObj at its default and _cmdRst empty.
            _cmdOp = op;

            _cmdInput = input;
        }

        public string CmdRst
        {
            get { return _cmdRst; }
            set { _cmdRst = value; }
        }

        public CommandOp CmdOp
        {
            get { return _cmdOp; }
            set { _cmdOp = value; }
        }

        public CommandObj CmdObj
        {
            get { return _cmdObj; }
            set { _cmdObj = value; }
        }

        public CInput CmdInput
        {
            get { return _cmdInput; }
        }
    }
}
