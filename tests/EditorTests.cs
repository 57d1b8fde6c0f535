/*
 * Property-grid editors as the grid uses them: the converters and editors found through the
 * properties' descriptors, and the drop-down editors' EditValue through a test editor service
 * that picks a list item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Xunit;

namespace IesEditor.Tests
{
	/// <summary>
	/// Drives the property-grid converters and drop-down editors as a PropertyGrid would: each
	/// editor is looked up through TypeDescriptor on a live object, its edit style is checked, and
	/// EditValue runs with one Grid serving as both context and editor service. Grid records the
	/// texts the editor lists and the index it preselects, then selects item Pick. So each test
	/// checks the offered items, the preselection and the value returned.
	/// </summary>
	public class EditorTests
	{
		/// <summary>Context and editor service of a grid: shows the list and selects item Pick.</summary>
		class Grid : ITypeDescriptorContext, IWindowsFormsEditorService
		{
			public object Instance { get; set; }
			/// <summary>
			/// Index of the list item to select; a negative value selects nothing.
			/// </summary>
			public int Pick = -1;
			/// <summary>
			/// -2 means DropDownControl was never called; once it is called this holds the editor's
			/// own preselection, -1 for none.
			/// </summary>
			public int Shown = -2;
			public List<string> Items = new List<string>();

			/// <summary>
			/// SelectedIndex is read before Pick changes it, so Shown is what the editor chose from
			/// the current value and not the test's choice.
			/// </summary>
			public void DropDownControl(Control control)
			{
				ListBox list = (ListBox)control;
				Shown = list.SelectedIndex;
				foreach (object item in list.Items) Items.Add(item.ToString());
				if (Pick >= 0) list.SelectedIndex = Pick;
			}
			public void CloseDropDown() { }
			public DialogResult ShowDialog(Form dialog) { return DialogResult.Cancel; }
			/// <summary>
			/// EditValue asks the provider for IWindowsFormsEditorService; returning this sends
			/// DropDownControl here, and every other service comes back null.
			/// </summary>
			public object GetService(Type serviceType) { return serviceType == typeof(IWindowsFormsEditorService) ? this : null; }
			public IContainer Container { get { return null; } }
			public PropertyDescriptor PropertyDescriptor { get { return null; } }
			public bool OnComponentChanging() { return true; }
			public void OnComponentChanged() { }
		}

		static PropertyDescriptor Property(object owner, string name)
		{
			return TypeDescriptor.GetProperties(owner)[name];
		}

		/// <summary>
		/// Runs one drop-down edit of property name on owner, starting from the property's current
		/// value, and returns whatever EditValue gives back.
		/// </summary>
		static object Edit(object owner, string name, int pick, Grid grid)
		{
			PropertyDescriptor pd = Property(owner, name);
			UITypeEditor editor = (UITypeEditor)pd.GetEditor(typeof(UITypeEditor));
			grid.Instance = owner;
			grid.Pick = pick;
			// Every editor tested through here must report DropDown, since the Grid only handles a
			// list box.
			Assert.Equal(UITypeEditorEditStyle.DropDown, editor.GetEditStyle(grid));
			return editor.EditValue(grid, grid, pd.GetValue(owner));
		}

		[Theory]
		[InlineData("0/0", "Default_selected_button_id_ref", 2, 0, (ushort)2)]
		[InlineData("0/0/3", "Default_valid_button_id_ref", 0, 1, (ushort)0xFFFF)]
		[InlineData("0/0/3/1", "Upper_button_id_ref", 1, 2, (ushort)1)]
		public void ButtonEditor_ListsTheButtonsOfThePage(string path, string property, int pick, int shown, ushort result)
		{
			TreeNode root = TreeEditingTests.BuildTree(TreeEditingTests.LoadMenu());
			Grid grid = new Grid();

			// The path picks a node of the tree built from the loaded menu, and its Tag is the
			// object whose property is edited.
			object value = Edit(TreeEditingTests.At(root, path).Tag, property, pick, grid);

			Assert.Equal(new[] { "None", "1 (Button#1)", "2 (Button#2)" }, grid.Items);
			// Shown is the item the editor matched to the property's current value, with None at
			// index 0.
			Assert.Equal(shown, grid.Shown);
			// Picking None (index 0) yields 0xFFFF, while picking a button item yields that
			// button's id, 1 or 2 here.
			Assert.Equal(result, value);
		}

		[Theory]
		[InlineData("0/0", 0, 1, (byte)0)]
		[InlineData("0/0/0/1", 0, 1, (byte)0)]
		public void PaletteEditor_ListsThePalettesOfTheDisplaySet(string path, int pick, int shown, byte result)
		{
			TreeNode root = TreeEditingTests.BuildTree(TreeEditingTests.LoadMenu());
			Grid grid = new Grid();

			object value = Edit(TreeEditingTests.At(root, path).Tag, "Palette_id_ref", pick, grid);

			// Items are labelled with the palette ID first, so picking index 0 yields ID 0 and not
			// a position.
			Assert.Equal(new[] { "0 (Palette#1)", "3 (Palette#2)" }, grid.Items);
			Assert.Equal(shown, grid.Shown);
			Assert.Equal(result, value);
		}

		[Fact]
		public void Editors_OnAnObjectOutsideTheTree_OfferOnlyNone()
		{
			Grid grid = new Grid();
			Page page = new Page();
			page.Palette_id_ref = 7;

			// Outside a tree the button editor finds no page, so it offers only None, and picking
			// it yields 0xFFFF.
			Assert.Equal((ushort)0xFFFF, Edit(page, "Default_activated_button_id_ref", 0, grid));
			Assert.Equal(new[] { "None" }, grid.Items);
			grid.Items.Clear();
			// With no display set to read, the palette editor shows an empty list with nothing
			// selected, and with no pick the starting 7 comes back.
			Assert.Equal((byte)7, Edit(page, "Palette_id_ref", -1, grid));
			Assert.Empty(grid.Items);
			Assert.Equal(-1, grid.Shown);
		}

		[Theory]
		[InlineData("Default_selected_button_id_ref", (ushort)0xFFFF, "None")]
		[InlineData("Default_selected_button_id_ref", (ushort)12, "12")]
		[InlineData("Palette_id_ref", (byte)5, "5")]
		public void Converters_ConvertToAndFromText(string property, object value, string text)
		{
			TypeConverter converter = Property(new Page(), property).Converter;

			Assert.Equal(text, converter.ConvertToString(value));
			// Assert.Equal on objects also compares types, so ConvertFromString must return a
			// ushort or byte that matches the property, not an int.
			Assert.Equal(value, converter.ConvertFromString(text));
		}

		[Fact]
		public void BackgroundImageTypeConverter_ShowsSizeOrNone()
		{
			TypeConverter converter = TypeDescriptor.GetProperties(typeof(Page))["BackgroundBitmap"].Converter;

			// A null bitmap shows as None, and a bitmap shows as its width x height.
			Assert.Equal("None", converter.ConvertToString(null));
			using (Bitmap bitmap = new Bitmap(4, 3))
				Assert.Equal("4 x 3", converter.ConvertToString(bitmap));
			// GetEditStyle is given a null context here, so the Modal style must not depend on
			// one.
			Assert.Equal(UITypeEditorEditStyle.Modal,
				((UITypeEditor)TypeDescriptor.GetProperties(typeof(Page))["BackgroundBitmap"].GetEditor(typeof(UITypeEditor))).GetEditStyle(null));
		}
	}
}
