namespace TOFViewer
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using TOF3DLibrary;

	/// <summary>
	/// Interaction logic for IndustrialProtocolRegisterUserControl.xaml
	/// </summary>
	public partial class IndustrialProtocolRegisterUserControl
		: UserControl
	{
		#region Statics

		/// <summary>
		/// These brushes are static, so every row shares the same instances; a frozen brush is
		/// read-only and can be shared across rows.
		/// </summary>
		public static readonly SolidColorBrush ODD_BACKGROUND_BRUSH = null;
		public static readonly SolidColorBrush EVEN_BACKGROUND_BRUSH = null;
		public static readonly SolidColorBrush VALUE_CHANGED_BACKGROUND_BRUSH = null;

		/// <summary>
		/// Static Constructor
		/// </summary>
		static IndustrialProtocolRegisterUserControl()
		{
			Color light_blue = Color.FromArgb(255, 180, 180, 255);
			Color dark_gray = Color.FromArgb(255, 220, 220, 220);
			Color white = Color.FromArgb(255, 255, 255, 255);

			// Create, configure, and freeze the ODD_BACKGROUND_BRUSH.
			ODD_BACKGROUND_BRUSH = new SolidColorBrush(dark_gray);
			// A frozen brush cannot be modified, so one row cannot change the colour shown by
			// every other row.
			ODD_BACKGROUND_BRUSH.Freeze();

			// Create, configure, and freeze the EVEN_BACKGROUND_BRUSH.
			EVEN_BACKGROUND_BRUSH = new SolidColorBrush(white);
			EVEN_BACKGROUND_BRUSH.Freeze();

			// Create the VALUE_CHANGED_BACKGROUND_BRUSH.
			VALUE_CHANGED_BACKGROUND_BRUSH = new SolidColorBrush(light_blue);
			EVEN_BACKGROUND_BRUSH.Freeze();
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Construct a new instance.
		/// </summary>
		public IndustrialProtocolRegisterUserControl()
		{
			InitializeComponent();
		}

		#endregion

		/// <summary>
		/// Sets the title entry, if needed.
		/// </summary>
		public void SetAsTitleEntry()
		{
			const string TITLE_TEXT = "Registers";
			const string TYPE_TEXT = "Type";
			const string UNITS_TEXT = "Units";
			const string VALUE_TEXT = "Value";
			const string DESCRIPTION_TEXT = "Description";

			_RegisterRangeTextBlock.Text = TITLE_TEXT;
			_RegisterDataTypeTextBlock.Text = TYPE_TEXT;
			_RegisterUnitsTextBlock.Text = UNITS_TEXT;
			_RegisterValueTextBlock.Text = VALUE_TEXT;
			_RegisterIDTextBlock.Text = DESCRIPTION_TEXT;
			_RegisterIDTextBlock.TextAlignment = System.Windows.TextAlignment.Center;
		}

		/// <summary>
		/// Sets the entry to that of a coil.
		/// </summary>
		/// <param name="startRegisterIndex"></param>
		/// <param name="startRegisterOffset"></param>
		/// <param name="registerID"></param>
		/// <param name="dataTypeID"></param>
		/// <param name="unitsID"></param>
		/// <param name="isEven"></param>
		public void SetAsCoilEntry(int startRegisterIndex, int startRegisterOffset, string registerID,
			string dataTypeID,
			string unitsID, bool isEven, IndustrialProtocolCoilBitDefinition[] coilBitDefinitions, bool showAllenBradleyTypes)
		{
			string coil_bit_definition_text = "";

			IndustrialProtocolCoilUserControl coil_user_control = null;
			IndustrialProtocolCoilBitDefinition coil_bit_definition = null;

			// Bit labels run 15 down to 0 for Allen-Bradley types and 16 down to 1 otherwise.
			int startingBitPosition = (showAllenBradleyTypes == true ? 15 : 16);

			RegisterDockPanel.Background = (isEven == true ? EVEN_BACKGROUND_BRUSH : ODD_BACKGROUND_BRUSH);

			// Set the coil id.
			string start_register_index_text = startRegisterIndex.ToString();

			_RegisterRangeTextBlock.Text = startRegisterIndex.ToString();

			// Set the register ID.
			_RegisterIDTextBlock.Text = registerID;

			// Set the data type ID.
			_RegisterDataTypeTextBlock.Text = dataTypeID;

			// Set the units ID.
			_RegisterUnitsTextBlock.Text = unitsID;

			// Set the value.
			_RegisterValueTextBlock.Text = "";
			// The value text and the coil panel share one Grid cell, so the text is hidden to let
			// the coils show.
			_RegisterValueTextBlock.Visibility = Visibility.Hidden;

			// This builds exactly 16 cells, highest label leftmost. SetCoilValues relies on this
			// order and count. Calling this method twice appends another 16 cells, and only the
			// first 16 are updated.
			for (int i = 0; i < 16; i++)
			{
				coil_bit_definition_text = "Bit " + (startingBitPosition - i).ToString() + System.Environment.NewLine + "Not Used";

				// See if there is a description for this coil bit.
				if (coilBitDefinitions != null)
				{
					for (int ii = 0; ii < coilBitDefinitions.Length; ii++)
					{
						coil_bit_definition = coilBitDefinitions[ii];

						// Definitions are matched on positions 16 down to 1 whatever the label
						// numbering. With Allen-Bradley labels, a definition at position 16
						// appears under "Bit 15".
						if (coil_bit_definition.ParentRegisterIndex == startRegisterOffset
							&& coil_bit_definition.BitPosition == (16 - i))
						{
							coil_bit_definition_text = "Bit " + (startingBitPosition - i).ToString() + System.Environment.NewLine + coil_bit_definition.CoilBitID;

							// When several definitions match, the first one in the array wins.
							break;
						}
					}
				}

				// Create a new coil controller.
				coil_user_control = new IndustrialProtocolCoilUserControl();
				// 16 cells of width 8 take 128 units, which fits inside the 140-wide value border.
				coil_user_control.Width = 8;
				coil_user_control._ParentDockPanel.ToolTip = coil_bit_definition_text;
				// This starting "0" is what the first SetCoilValues call compares against, so bits
				// that start at 1 are highlighted on the first update.
				coil_user_control._BitStateTextBlock.Text = "0";

				// Only even-numbered positions get a label, for example 16, 14, ... 2, or 14, ...
				// 0.
				if (((startingBitPosition - i) % 2) == 0)
				{
					coil_user_control._BitPositionTextBlock.Text = (startingBitPosition - i).ToString();
				}
				else
				{
					coil_user_control._BitPositionTextBlock.Text = "";
				}

				// Append it.
				_RegisterCoilsStackPanel.Children.Add(coil_user_control);
			}
		}

		/// <summary>
		/// Sets the entry to that of a register.
		/// </summary>
		/// <param name="startRegisterIndex"></param>
		/// <param name="totalRegisters"></param>
		/// <param name="registerID"></param>
		/// <param name="dataTypeID"></param>
		/// <param name="unitsID"></param>
		/// <param name="isEven"></param>
		public void SetAsRegisterEntry(int startRegisterIndex, int totalRegisters, string registerID, string dataTypeID, string unitsID, bool isEven)
		{
			RegisterDockPanel.Background = (isEven == true ? EVEN_BACKGROUND_BRUSH : ODD_BACKGROUND_BRUSH);

			// Set the register range.
			string register_index_text = startRegisterIndex.ToString();

			// For example, start 100 and total 3 gives "100-102". A total of 0 or 1 shows only the
			// start.
			if (totalRegisters > 1)
			{
				register_index_text += "-";
				register_index_text += (startRegisterIndex + totalRegisters - 1).ToString();
			}

			_RegisterRangeTextBlock.Text = register_index_text;

			// Set the register ID.
			_RegisterIDTextBlock.Text = registerID;

			// Set the data type ID.
			_RegisterDataTypeTextBlock.Text = dataTypeID;

			// Set the units ID.
			_RegisterUnitsTextBlock.Text = unitsID;

			// Set the value.
			_RegisterValueTextBlock.Text = "";
		}

		/// <summary>
		/// Sets the entry to that of a reserved register.
		/// </summary>
		/// <param name="startRegisterIndex"></param>
		/// <param name="totalRegisters"></param>
		/// <param name="isEven"></param>
		public void SetAsReservedEntry(int startRegisterIndex, int totalRegisters, bool isEven)
		{
			RegisterDockPanel.Background = (isEven == true ? EVEN_BACKGROUND_BRUSH : ODD_BACKGROUND_BRUSH);

			// Set the register range.
			string register_index_text = startRegisterIndex.ToString();

			if (totalRegisters > 1)
			{
				register_index_text += "-";
				register_index_text += (startRegisterIndex + totalRegisters - 1).ToString();
			}

			_RegisterRangeTextBlock.Text = register_index_text;

			// Set the register ID.
			_RegisterIDTextBlock.Text = "(Reserved...)";

			// Set the data type ID.
			_RegisterDataTypeTextBlock.Text = "";

			// Set the units ID.
			_RegisterUnitsTextBlock.Text = "";

			// Set the value.
			_RegisterValueTextBlock.Text = "";

			// Exclude anything we don't want shown.
			_RegisterDataTypeBorder.Visibility = Visibility.Hidden;
			// Hidden, unlike Collapsed, keeps each border's width reserved, so the remaining
			// columns stay aligned with other rows.
			_RegisterUnitsBorder.Visibility = Visibility.Hidden;
			_RegisterValueBorder.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Update the coil value.
		/// </summary>
		/// <param name="coilUserControl"></param>
		/// <param name="textValue"></param>
		/// <param name="highlightIfChanged"></param>
		private void UpdateCoilValue(IndustrialProtocolCoilUserControl coilUserControl, string textValue, bool highlightIfChanged)
		{
		}

		/// <summary>
		/// Sets the register values.
		/// </summary>
		/// <param name="b1"></param>
		/// <param name="b2"></param>
		public void SetCoilValues(byte b1, byte b2, bool highlightIfChanged)
		{
			IndustrialProtocolCoilUserControl coil_user_control = null;
			byte bit_mask = 0;
			string bit_text = "0";

			_RegisterValueTextBlock.Visibility = Visibility.Hidden;

			// SetAsCoilEntry must have run first, or Children[i] is out of range. Cells 0 to 7
			// take b1 from its bit 7 down to bit 0.
			for (int i = 0; i < 8; i++)
			{
				coil_user_control = _RegisterCoilsStackPanel.Children[i] as IndustrialProtocolCoilUserControl;

				// For example, i = 0 gives mask 0x80 and i = 7 gives 0x01.
				bit_mask = Convert.ToByte(1 << (7 - i));

				bit_text = ((Convert.ToByte(b1 & bit_mask) == bit_mask) == true ? "1" : "0");

				// A cell is highlighted only when its bit differs from the last shown text.
				// Otherwise the highlight is cleared, so it lasts for a single update.
				if (highlightIfChanged == true
					&& coil_user_control._BitStateTextBlock.Text != bit_text)
				{
					coil_user_control._ParentDockPanel.Background = VALUE_CHANGED_BACKGROUND_BRUSH;
				}
				else
				{
					coil_user_control._ParentDockPanel.Background = null;
				}

				coil_user_control._BitStateTextBlock.Text = bit_text;
			}

			for (int i = 0; i < 8; i++)
			{
				// Cells 8 to 15 take b2 from its bit 7 down to bit 0.
				coil_user_control = _RegisterCoilsStackPanel.Children[8 + i] as IndustrialProtocolCoilUserControl;

				bit_mask = Convert.ToByte(1 << (7 - i));

				bit_text = ((Convert.ToByte(b2 & bit_mask) == bit_mask) == true ? "1" : "0");

				if (highlightIfChanged == true
					&& coil_user_control._BitStateTextBlock.Text != bit_text)
				{
					coil_user_control._ParentDockPanel.Background = VALUE_CHANGED_BACKGROUND_BRUSH;
				}
				else
				{
					coil_user_control._ParentDockPanel.Background = null;
				}

				coil_user_control._BitStateTextBlock.Text = bit_text;
			}

			_RegisterCoilsStackPanel.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Sets the value of this register.
		/// </summary>
		/// <param name="valueText"></param>
		public void SetValue(string valueText, bool highlightIfChanged)
		{
			// In coil rows the coils are hidden so the value text can use the same Grid cell.
			if (_RegisterCoilsStackPanel.Children.Count > 0)
			{
				_RegisterCoilsStackPanel.Visibility = Visibility.Hidden;
			}


			// An unchanged value clears the highlight, so only the most recent change stays
			// marked.
			if (_RegisterValueTextBlock.Text == valueText)
			{
				_RegisterValueBorder.Background = null;
			}
			else
			{
				_RegisterValueTextBlock.Text = valueText;
				_RegisterValueBorder.Background = (highlightIfChanged == true ? VALUE_CHANGED_BACKGROUND_BRUSH : null);
			}

			// Only coil rows had the text hidden (by SetAsCoilEntry), so only they need it shown
			// again.
			if (_RegisterCoilsStackPanel.Children.Count > 0)
			{
				_RegisterValueTextBlock.Visibility = Visibility.Visible;
			}
		}
	}
}
