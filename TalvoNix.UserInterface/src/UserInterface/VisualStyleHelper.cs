using System;
using System.Drawing;
using System.Linq;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The visual styles the user can choose in the options, the colours of the active one, and
	/// VisualStyleChanged when another is chosen. The choice is kept in
	/// UserPreferences.VisualStyleName.
	/// </summary>
	public static class VisualStyleHelper
	{
		/// <summary>
		/// A visual style: its name and the colours the grids and records use.
		/// </summary>
		public class VisualStyleName
		{
			public VisualStyleName(string name, VisualStyleColors colors)
			{
				Name = name;
				Colors = colors;
			}

			public string Name { get; }
			public VisualStyleColors Colors { get; }

			public override string ToString()
			{
				return Name;
			}
		}

		public class VisualStyleColors
		{
			public Color Text { get; set; }
			public Color SelectedFocused { get; set; }
			public Color SelectedUnfocused { get; set; }
			public Color SelectedFocusedReadOnly { get; set; }
		}

		private static readonly VisualStyleName[] sStyles =
		{
			new VisualStyleName("Standard", new VisualStyleColors
			{
				Text = SystemColors.WindowText,
				SelectedFocused = SystemColors.Highlight,
				SelectedUnfocused = SystemColors.InactiveCaption,
				SelectedFocusedReadOnly = SystemColors.ControlDark
			}),
			new VisualStyleName("Dark", new VisualStyleColors
			{
				Text = Color.WhiteSmoke,
				SelectedFocused = Color.SteelBlue,
				SelectedUnfocused = Color.DimGray,
				SelectedFocusedReadOnly = Color.SlateGray
			})
		};

		public static event EventHandler VisualStyleChanged;

		public static VisualStyleName[] VisualStyleNames
		{
			get { return (VisualStyleName[])sStyles.Clone(); }
		}

		public static VisualStyleName ActiveStyle { get; private set; } = sStyles[0];

		public static VisualStyleColors Colors
		{
			get { return ActiveStyle.Colors; }
		}

		/// <summary>
		/// Makes the named style active (an unknown name gives the standard style) and raises
		/// VisualStyleChanged when that changed the style.
		/// </summary>
		public static void SetVisualStyle(string styleName)
		{
			VisualStyleName style = sStyles.FirstOrDefault(s => s.Name == styleName) ?? sStyles[0];
			if (style == ActiveStyle)
				return;
			ActiveStyle = style;
			VisualStyleChanged?.Invoke(null, EventArgs.Empty);
		}

		public static void SetVisualStyle(VisualStyleName style)
		{
			SetVisualStyle(style.Name);
		}

		public static void SetVisualStyleFromUserPreferences()
		{
			SetVisualStyle(UserPreferences.VisualStyleName);
		}
	}
}
