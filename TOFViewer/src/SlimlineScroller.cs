/*
 * Drives a WPF navigation bar over a list of entries: first/previous/next/last buttons and a
 * draggable thumb that shows the current frame number. The host pushes the entry count, index and
 * frame number in through UpdateScrollerState. The control moves the thumb by setting its left
 * margin. When the user clicks a button or drags the thumb, the control changes its own
 * _DisplayIndex and raises PropertyChanged with "DisplayIndexChanged". The host then reads the new
 * value from DisplayIndex. During a drag, mouse down captures the mouse and records start
 * positions, each move repositions the thumb and recomputes the index, and mouse up releases the
 * capture.
 */
#pragma warning disable 1591 // disable warnings for missing comments

namespace TOFViewer
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	/// <summary>
	/// Interaction logic for SlimlineScroller.xaml
	/// </summary>
	public partial class SlimlineScroller : UserControl, System.ComponentModel.INotifyPropertyChanged
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected void FirePropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		private int _TotalEntries = 0;
		private int _DisplayIndex = 0;
		private int _DisplayFrameNumber = 0;
		private bool _ThumbDragActive = false;
		private double _ThumbMouseStartX = 0.0; // based off the horizontal coordinate of the scroller area of the scroller control
		private double _ThumbInitialX = 0.0; // based off the horizontal coordinate of the scroller area of the scroller control

		/// <summary>
		/// Maps an index to a left margin inside the scroll area, spreading indices evenly over the
		/// width minus the thumb width. For example, with a width of 200, a thumb of 40, 5 entries
		/// and index 2, the margin is (200-40)*2/4 = 80.
		/// </summary>
		private void UpdateThumbPosition(int displayIndex, int totalEntries)
		{
			double thumbOffsetX = 0;
			double scrollerWidth = this._ScrollAreaRectangle.ActualWidth;
			double thumbWidth = this._ThumbParentGrid.ActualWidth;
			if (totalEntries <= 1)
			{
				// With zero or one entry there is no range to spread over, so the thumb is
				// centred.
				thumbOffsetX = ((scrollerWidth * 0.5) - (thumbWidth * 0.5));
			}
			else if (totalEntries == 2)
			{
				if (displayIndex <= 0)
				{
					thumbOffsetX = 0;
				}
				else
				{
					thumbOffsetX = (scrollerWidth - thumbWidth);
				}
			}
			else
			{
				scrollerWidth -= thumbWidth;
				thumbOffsetX = scrollerWidth * (System.Convert.ToDouble(displayIndex) / System.Convert.ToDouble(totalEntries - 1));
			}
			this._ThumbParentGrid.Margin = new Thickness(thumbOffsetX, 0, 0, 0);
		}

		public SlimlineScroller()
		{
			this.InitializeComponent();
		}

		public void UpdateScrollerState(int totalEntries, int displayIndex, int displayFrameNumber, bool forceFullUpdate)
		{
			// The button states are reworked only when the entry count changes or the caller
			// forces it. Otherwise the thumb moves only when the index differs from the stored
			// one. For zero or one entry, the thumb text and position are left as they were.
			if ((this._TotalEntries != totalEntries) || forceFullUpdate)
			{
				if (totalEntries <= 0)
				{
					this._GotoFirstParentGrid.IsEnabled = false;
					this._GotoPreviousParentGrid.IsEnabled = false;
					this._GotoLastParentGrid.IsEnabled = false;
					this._GotoNextParentGrid.IsEnabled = false;
				}
				else if (totalEntries == 1)
				{
					this._GotoFirstParentGrid.IsEnabled = false;
					this._GotoPreviousParentGrid.IsEnabled = false;
					this._GotoLastParentGrid.IsEnabled = false;
					this._GotoNextParentGrid.IsEnabled = false;
				}
				else
				{
					this._GotoFirstParentGrid.IsEnabled = true;
					this._GotoPreviousParentGrid.IsEnabled = true;
					this._GotoLastParentGrid.IsEnabled = true;
					this._GotoNextParentGrid.IsEnabled = true;
					this._ThumbTextBlock.Text = displayFrameNumber.ToString();
					this.UpdateThumbPosition(displayIndex, totalEntries);
				}
			}
			else if (this._DisplayIndex != displayIndex)
			{
				this._ThumbTextBlock.Text = displayFrameNumber.ToString();
				this.UpdateThumbPosition(displayIndex, totalEntries);
			}

			// The inputs are stored on every path, so the next call compares against them.
			this._TotalEntries = totalEntries;
			this._DisplayIndex = displayIndex;
			this._DisplayFrameNumber = displayFrameNumber;
		}

		/// <summary>
		/// UpdateScrollerState never touches _ThumbTitleBlock, so this title stays until another
		/// SetDisplayedItem call replaces it.
		/// </summary>
		public void SetDisplayedItemAsFrameBuffer(int frameNumber)
		{
			// NOTE: call after UpdateScrollerState()
			this._ThumbTitleBlock.Text = "Buffer*";
			this._ThumbTextBlock.Text = frameNumber.ToString();
			this._DisplayFrameNumber = frameNumber;
		}

		public void SetDisplayedItemAsFileBuffer()
		{
			this._ThumbTitleBlock.Text = "File";
			this._ThumbTextBlock.Text = "(see info)";
			this._DisplayFrameNumber = 0;
		}

		/// <summary>
		/// The button handlers only move the thumb and notify. The thumb text is not changed here.
		/// </summary>
		private void OnGotoFirstMouseButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (this._DisplayIndex > 0)
			{
				this._DisplayIndex = 0;
				this.UpdateThumbPosition(this._DisplayIndex, this._TotalEntries);
				this.FirePropertyChanged("DisplayIndexChanged");
			}
		}

		private void OnGotoPreviousMouseButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (this._DisplayIndex > 0)
			{
				this._DisplayIndex -= 1;
				this.UpdateThumbPosition(this._DisplayIndex, this._TotalEntries);
				this.FirePropertyChanged("DisplayIndexChanged");
			}
		}

		private void OnGotoNextMouseButtonDown(object sender, MouseButtonEventArgs e)
		{
			// This keeps the index below _TotalEntries, so with zero or one entry nothing moves.
			if ((this._DisplayIndex + 1) < this._TotalEntries)
			{
				this._DisplayIndex += 1;
				this.UpdateThumbPosition(this._DisplayIndex, this._TotalEntries);
				this.FirePropertyChanged("DisplayIndexChanged");
			}
		}

		private void OnGotoLastMouseButtonDown(object sender, MouseButtonEventArgs e)
		{
			if ((this._DisplayIndex + 1) < this._TotalEntries)
			{
				this._DisplayIndex = this._TotalEntries - 1;
				this.UpdateThumbPosition(this._DisplayIndex, this._TotalEntries);
				this.FirePropertyChanged("DisplayIndexChanged");
			}
		}

		private void OnThumbMouseDown(object sender, MouseButtonEventArgs e)
		{
			// If capture fails, no drag starts and mouse moves are ignored.
			if (!this._ThumbDragRectangle.CaptureMouse())
			{
				return;
			}
			this._ThumbDragActive = true;
			// The pointer start and the thumb's starting margin are both recorded, so each move
			// applies the pointer's total offset to the original margin.
			this._ThumbMouseStartX = e.MouseDevice.GetPosition(this._ScrollerParentDockPanel).X;
			this._ThumbInitialX = this._ThumbParentGrid.Margin.Left;
		}

		private void OnThumbMouseUp(object sender, MouseButtonEventArgs e)
		{
			this._ThumbDragActive = false;
			this._ThumbMouseStartX = 0.0;
			this._ThumbInitialX = 0.0;
			this._ThumbDragRectangle.ReleaseMouseCapture();
		}

		private void OnThumbMouseMove(object sender, MouseEventArgs e)
		{
			if (this._ThumbDragActive)
			{
				var mouseX = e.MouseDevice.GetPosition(this._ScrollerParentDockPanel).X;
				var deltaX = mouseX - this._ThumbMouseStartX;

				double x = (this._ThumbInitialX + deltaX);
				// Clamps the thumb to the range from 0 to the scroll width minus the thumb width.
				if (x < 0)
				{
					x = 0.0;
				}
				else if ((x + this._ThumbParentGrid.ActualWidth) > this._ScrollAreaRectangle.ActualWidth)
				{
					x = (this._ScrollAreaRectangle.ActualWidth - this._ThumbParentGrid.ActualWidth);
				}
				this._ThumbParentGrid.Margin = new Thickness(x, 0, 0, 0);

				// Also update the global scroller state
				int displayIndex = System.Convert.ToInt32(System.Math.Round((x / (this._ScrollAreaRectangle.ActualWidth - this._ThumbParentGrid.ActualWidth)) * (this._TotalEntries - 1)));

				// The event fires only when the rounded index actually changes, not on every pixel
				// of movement.
				if (this._DisplayIndex != displayIndex)
				{
					this._DisplayIndex = displayIndex;
					this.FirePropertyChanged("DisplayIndexChanged");
				}
			}
		}

		public int DisplayIndex
		{
			get { return this._DisplayIndex; }
		}

		/// <summary>
		/// True only when at least one entry exists and the index lies in the range 0 to
		/// _TotalEntries - 1.
		/// </summary>
		public bool IsDisplayIndexValid
		{
			get
			{
				if (this._TotalEntries <= 0)
				{
					return false;
				}
				if (this._DisplayIndex < 0)
				{
					return false;
				}
				if (this._DisplayIndex >= this._TotalEntries)
				{
					return false;
				}
				return true;
			}
		}
	}
}
