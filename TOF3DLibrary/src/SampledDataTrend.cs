using System.Collections.Generic;

namespace TOF3DLibrary
  {
  /// <summary>
  /// Keeps the last MaximumEntries samples together with a running minimum and maximum per sample;
  /// the three lists always have the same length and index.
  /// </summary>
  public class SampledDataTrend
    {
    private int _MaximumEntries;
    private List<double> _Entries = new List<double>();
    private List<double> _Minimums = new List<double>();
    private List<double> _Maximums = new List<double>();
    private double _MinimumTrendValue;
    private double _MaximumTrendValue;
    private object _DataLock = new object();

    public SampledDataTrend()
      {
      }

    /// <summary>
    /// Resets all data in this object.
    /// Note that the calling code must explicitly lock the data prior to calling this method.
    /// </summary>
    private void Reset()
      {
      _Entries.Clear();
      _Minimums.Clear();
      _Maximums.Clear();
      _MaximumEntries = 0;
      _MinimumTrendValue = 0;
      _MaximumTrendValue = 0;
      }

    /// <summary>
    /// Initializes all values to their default values.
    /// Calling this method clears out all the sampled data.
    /// </summary>
    /// <param name="maximumEntries"></param>
    /// <param name="forceReset"></param>
    public void Initialize(int maximumEntries, bool forceReset)
      {
      lock (_DataLock)
        {
        // Changing the capacity discards existing samples; calling again with the same capacity
        // and no forceReset keeps them.
        if (forceReset || (_MaximumEntries != maximumEntries))
          {
          Reset();
          }
        _MaximumEntries = maximumEntries;
        }
      }

    /// <summary>
    /// Each stored minimum is the lowest minimum passed since the first sample, and each maximum
    /// the highest. For example, minimums 5, 3, 7 are stored as 5, 3, 3. The trend values are those
    /// of the newest sample.
    /// </summary>
    public bool Update(double newValue, double minimum, double maximum)
      {
      lock (_DataLock)
        {
        double latestMinimum = 0;
        double latestMaximum = 0;
        // see if we have any entries already
        if (_Entries.Count > 0)
          {
          // see if we need to modify the minimum trend
          latestMinimum = _Minimums[_Minimums.Count - 1];
          if (minimum < latestMinimum)
            {
            _Minimums.Add(minimum);
            }
          else
            {
            _Minimums.Add(latestMinimum);
            }
          // see if we need to modify the maximum trend
          latestMaximum = _Maximums[_Maximums.Count - 1];
          if (maximum > latestMaximum)
            {
            _Maximums.Add(maximum);
            }
          else
            {
            _Maximums.Add(latestMaximum);
            }
          }
        else
          {
          _Minimums.Add(minimum);
          _Maximums.Add(maximum);
          }
        _Entries.Add(newValue);
        // see if we have more entries than desired
        while (_Entries.Count > _MaximumEntries)
          {
          _Entries.RemoveRange(0, 1);
          _Minimums.RemoveRange(0, 1);
          _Maximums.RemoveRange(0, 1);
          }
        if (_Entries.Count > 0)
          {
          _MinimumTrendValue = _Minimums[_Entries.Count-1];
          _MaximumTrendValue = _Maximums[_Entries.Count - 1];
          }
        }
      return true;
      }

    /// <summary>
    /// Copies the samples into caller arrays without resizing them. Returns false, leaving
    /// actualEntries unchanged, if any array is null or more samples are held than maximumEntries
    /// allows.
    /// </summary>
    public bool GetTrendEntries(double[] entries, double[] minimums, double[] maximums,
      int maximumEntries, ref int actualEntries)
      {
      if ((entries == null) || (minimums == null) || (maximums == null))
        {
        return false;
        }
      lock (_DataLock)
        {
        if (_Entries.Count > maximumEntries)
          {
          return false;
          }
        for (int i = 0; i < _Entries.Count; i++)
          {
          entries[i] = _Entries[i];
          minimums[i] = _Minimums[i];
          maximums[i] = _Maximums[i];
          }
        actualEntries = _Entries.Count;
        }
      return true;
      }

    #region properties

    public int MaximumEntries
      {
      get
        {
        return _MaximumEntries;
        }
      }

    /// <summary>
    /// These lists are returned directly, without the lock, so callers read them while Update may
    /// be changing them.
    /// </summary>
    public List<double> Entries
      {
      get
        {
        return _Entries;
        }
      }

    public List<double> Minimums
      {
      get
        {
        return _Minimums;
        }
      }

    public List<double> Maximums
      {
      get
        {
        return _Maximums;
        }
      }

    public double MinimumTrendValue
      {
      get
        {
        return _MinimumTrendValue;
        }
      }

    public double MaximumTrendValue
      {
      get
        {
        return _MaximumTrendValue;
        }
      }

    #endregion
    }
  }
