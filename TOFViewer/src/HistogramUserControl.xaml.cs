/*
 * Renders a histogram as a row of bars. UpdateHistogram copies the histogram's ID and value range
 * into text blocks, keeps one observable BinEntry per bin, and scales each bin's share of all
 * entries into a bar height between 0 and 30. The bin collection is rebuilt and rebound only when
 * the bin count changes. Otherwise the existing entries are updated in place, and their change
 * notifications refresh the bound bars.
 */
using System;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;

using TOF3DLibrary;

namespace TOFViewer
{
  public partial class HistogramUserControl : UserControl
  {
    /// <summary>
    /// Bindable height of one bar. The setter raises PropertyChanged only when the value differs,
    /// so an unchanged bin causes no redraw.
    /// </summary>
    public class BinEntry : INotifyPropertyChanged
    {
      public double _Height;

      public double Height
      {
        set
        {
          if (this._Height != value)
          {
            this._Height = value;
            this.FirePropertyChanged("Height");
          }
        }
        get
        {
          return this._Height;
        }
      }

      public event PropertyChangedEventHandler PropertyChanged;
      protected void FirePropertyChanged(string propertyName)
      {
        PropertyChangedEventHandler handler = this.PropertyChanged;
        if (handler != null)
        {
          handler(this, new PropertyChangedEventArgs(propertyName));
        }
      }
    }

    private ObservableCollection<BinEntry> _BinCollection = new ObservableCollection<BinEntry>();

    private int _MinimumValue = 0;
    private int _MaximumValue = 0;

    public HistogramUserControl()
    {
      this.InitializeComponent();
    }

    public void UpdateHistogram(TOFHistogram histogram)
    {
      double barPercent = (double)0;
      bool newItemSource = false;

      if (this._TitleTextBlock.Text != histogram.ID)
      {
        this._TitleTextBlock.Text = histogram.ID;
      }

      // The last shown limits are cached so that each text block is rewritten only when its value
      // changes.
      if (this._MinimumValue != histogram.MinimumValue)
      {
        this._MinimumValue = histogram.MinimumValue;
        this._MinimumValueTextBlock.Text = histogram.MinimumValue.ToString();
      }

      if (this._MaximumValue != histogram.MaximumValue)
      {
        this._MaximumValue = histogram.MaximumValue;
        this._MaximumValueTextBlock.Text = histogram.MaximumValue.ToString();
      }

      if (this._BinCollection.Count != histogram.TotalBins)
      {
        newItemSource = true;
        this._BinCollection.Clear();

        for (int lp = 0; lp < histogram.TotalBins; lp++)
        {
          this._BinCollection.Add(new BinEntry());
        }
      }

      // Runs on every call, whether or not the collection was rebuilt, so every bin's height
      // reflects the current counts.
      for (int lp = 0; lp < histogram.TotalBins; lp++)
      {
        BinEntry binEntry = this._BinCollection[lp];

        barPercent = System.Convert.ToDouble(histogram.Bins[lp]) / System.Convert.ToDouble(histogram.TotalEntries);

        // An empty bin gets no bar, and a bin holding all entries gets the full 30. Anything in
        // between starts at 1 so a nonempty bin stays visible: 25 of 100 entries gives 1 + 0.25 ×
        // 29 = 8.25.
        if (barPercent <= (double)0)
        {
          binEntry.Height = (double)0;
        }
        else if (barPercent >= (double)1.0)
        {
          binEntry.Height = (double)30;
        }
        else
        {
          binEntry.Height = 1 + (barPercent * 29);
        }
      }

      if (newItemSource == true)
      {
        this._BinsItemsControl.ItemsSource = this._BinCollection;
      }
    }
  }
}
