/*
 * Keeps a time-windowed trend of values, thinned to at most one sample per step. Initialize sets
 * the window length and derives the step from the entry count. Update accepts a sample only if a
 * step has passed since the last accepted one, and then drops samples older than the window.
 * GetTrendEntries copies the retained entries out, and all of these work under _DataLock.
 */
using System.Collections.Generic;

namespace TOF3DLibrary
  {
  /// <summary>
  /// One sample: its elapsed time in milliseconds and its value.
  /// </summary>
  public class TrendEntry
    {
    public long ElapsedMsec;
    public double Value;

    public TrendEntry()
      {
      }

    public TrendEntry(long elapsedMsec, double value)
      {
      ElapsedMsec = elapsedMsec;
      Value = value;
      }
    };

  public class TimedDataTrend
    {
    private long _WindowSizeMsec;
    private long _WindowStepMsec;
    private int _MaximumEntries;
    private List<TrendEntry> _Entries = new List<TrendEntry>();
    /// <summary>
    /// Reused holder of the last accepted sample. List entries are separate copies, so changing
    /// this object does not change them.
    /// </summary>
    private TrendEntry _LatestEntry = new TrendEntry();
    private object _DataLock = new object();

    public TimedDataTrend()
      {
      }

    /// <summary>
    /// Resets all data in this object.
    /// Note that the calling code must explicitly lock the data prior to calling this method.
    /// </summary>
    private void Reset()
      {
      _Entries.Clear();
      _WindowSizeMsec = 0;
      _WindowStepMsec = 0;
      _MaximumEntries = 0;
      _LatestEntry.ElapsedMsec = 0;
      _LatestEntry.Value = 0;
      }

    /// <summary>
    /// Initializes all values to their default values.
    /// Calling this method clears out all the sampled data.
    /// </summary>
    /// <param name="windowSizeMsec"></param>
    /// <param name="maximumEntries"></param>
    /// <param name="forceReset"></param>
    public void Initialize(long windowSizeMsec, int maximumEntries, bool forceReset)
      {
      lock (_DataLock)
        {
        if (forceReset || (_WindowSizeMsec != windowSizeMsec)
          || (_MaximumEntries != maximumEntries))
          {
          Reset();
          }
        _WindowSizeMsec = windowSizeMsec;
        // Uses integer division: a 10000 ms window with 100 entries gives a 100 ms step. A
        // maximumEntries of zero throws DivideByZeroException.
        _WindowStepMsec = windowSizeMsec / maximumEntries;
        _MaximumEntries = maximumEntries;
        }
      }

    public bool Update(long elapsedMsec, double newValue)
      {
      // Every sample is rejected until Initialize sets a positive window.
      if (_WindowSizeMsec <= 0)
        {
        return false;
        }
      lock (_DataLock)
        {
        // see if we have any entries already
        if (_Entries.Count > 0)
          {
          // see if the new value is even required
          if (_LatestEntry.ElapsedMsec + _WindowStepMsec > elapsedMsec)
            {
            return false;
            }
          // A sample is stored only once a full step has passed. With a 100 ms step and the latest
          // at 1000 ms, a sample at 1050 is rejected above and one at 1100 is stored.
          _LatestEntry.ElapsedMsec = elapsedMsec;
          _LatestEntry.Value = newValue;
          _Entries.Add(new TrendEntry(_LatestEntry.ElapsedMsec, _LatestEntry.Value));
          // see if we have more entries than desired
          while (_Entries.Count > 0)
            {
            // Oldest entries are removed until the first lies within the window of the newest.
            // With a 10000 ms window and the newest at 12000 ms, entries from 2000 ms on stay. The
            // new entry always passes, so the list never empties here.
            if (_Entries[0].ElapsedMsec + _WindowSizeMsec >= _LatestEntry.ElapsedMsec)
              {
              break;
              }
            _Entries.RemoveRange(0, 1);
            }
          return true;
          }
        else
          {
          // The first sample after a reset is always stored.
          _LatestEntry.ElapsedMsec = elapsedMsec;
          _LatestEntry.Value = newValue;
          _Entries.Add(new TrendEntry(_LatestEntry.ElapsedMsec, _LatestEntry.Value));
          return true;
          }
        }
      }

    public bool GetTrendEntries(TrendEntry[] entries, int maximumEntries, ref int actualEntries)
      {
      if (entries == null)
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
          // Copies references, so the caller's array shares the TrendEntry objects with the list.
          // The array must hold at least the current count.
          entries[i] = _Entries[i];
          }
        actualEntries = _Entries.Count;
        }
      return true;
      }

    #region properties

    public long WindowSizeMsec
      {
      get
        {
        return _WindowSizeMsec;
        }
      }

    public int MaximumEntries
      {
      get
        {
        return _MaximumEntries;
        }
      }

    public List<TrendEntry> Entries
      {
      get
        {
        // Returns the live list, not a copy, and reads through it are not under _DataLock.
        return _Entries;
        }
      }

    public TrendEntry LatestEntry
      {
      get
        {
        return _LatestEntry;
        }
      }

    #endregion
    }
  }
