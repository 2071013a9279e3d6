namespace TOF3DLibrary
{
  #region Using
  using System;
  using System.ComponentModel;
  #endregion

  /// <summary>
  /// The Base Class for User Input/Commands.
  /// Can be either an User-Input (individual or indexed) or
  /// a User-Output (individual or indexed)
  /// </summary>
  public abstract class CInput : INotifyPropertyChanged
  {
    #region Variables
    protected string _TextID;

    INPUT_TYPE _InputType;
    protected BannerCommandPort _BannerCommandPort;

    // The minimum protocol version needed for the input to be available 
    int _MinProtocol;

    #endregion

    // Constructor
    public CInput(BannerCommandPort bannerCommandPort,
        INPUT_TYPE inputType,
        string textID,
        int minProtocol)
    {
      _TextID = textID;
      _InputType = inputType;
      _MinProtocol = minProtocol;
      _BannerCommandPort = bannerCommandPort;
    }

    /// <summary>
    /// Request input-value from sensor (as ASCII string)  
    /// </summary>
    /// <param name="extended">
    /// if extended = false:
    /// A 'GET' request is created using the Input-Text
    /// For example: A GET-request for the "X-Dim-Correction"
    /// would have the string "Get X-Dim-Correction" as request
    /// 
    /// if extended = true:
    /// A 'GETEXT' request is created using the Input-Text,
    /// for example "GetExt X-Dim-Correction"
    /// </param>
    public bool GetFromSensor(bool extended = false)
    {
      // Nothing is sent when the input is unavailable; the caller just gets false.
      if (!IsAvailable)
      {
        return false;
      }

      CommandData data = new CommandData(CommandOp.READ_OP, this);

       // The trailing space separates keyword and text ID, e.g. "GetExt X-Dim-Correction".
       string cmd = (extended ? "GetExt " : "Get ") + this._TextID;

      // Now we execute the command
      return _BannerCommandPort.ExeCmdBlock(cmd, data);

    }

    /// <summary>
    /// Event for GUI to update ... 
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    protected void NotifyPropertyChanged(String propertyName)
    {
      // Nothing is raised while no listener is attached.
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }


    public bool IsAvailable
      {
        get
        {
          // The port is checked for null before reading its version, so an unset port counts as
          // unavailable instead of throwing. The bound is inclusive: a protocol version equal to
          // _MinProtocol is available.
          return _BannerCommandPort != null
                  && _BannerCommandPort.ProtocolVersion >= _MinProtocol;
        }
      }

    public string TextID
    {
        get
        {
            return _TextID;
        }
    }

    public BannerCommandPort BannerCommandPort
    {
      get
      {
          return _BannerCommandPort;
      }
    }
  }
}
