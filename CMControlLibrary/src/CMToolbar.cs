/*
 * Keeps the toolbar's item list, the subset currently shown, and a context menu for display mode,
 * hiding and customizing. AddItem wraps each item and rebuilds VisibleItems from every wrapped
 * item whose Visible flag is set. CommitDefaultToolbar builds the customization model from the
 * current items and records the shown set as the default. It must run before the Customize
 * command, whose handler uses that model. When the dialog returns true, the Visible flags and
 * VisibleItems are rewritten from the dialog's list.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CMControlLibrary
{
	// ---------------------------------------------------------------------------
	public class CMToolbar : INotifyPropertyChanged
	{
		// ---------------------------------------------------------------------------
		#region Properties
		
		public IList<CMIToolbarMenuItem> Items
		{
			get { return _Items; }
			private set
			{
				if (Equals(_Items, value))
					return;
				_Items = value;
				OnPropertyChanged("Items");
			}
		}
		IList<CMIToolbarMenuItem> _Items;

		public IList<CMIToolbarMenuItem> ContextMenuItems
		{
			get { return _ContextMenuItems; }
			private set
			{
				if (Equals(_ContextMenuItems, value))
					return;
				_ContextMenuItems = value;
				OnPropertyChanged("ContextMenuItems");
			}
		}
		IList<CMIToolbarMenuItem> _ContextMenuItems;

		public ObservableCollection<CMToolbarItem> VisibleItems
		{
			get { return _VisibleItems; }
			private set
			{
				if (Equals(_VisibleItems, value))
					return;
				_VisibleItems = value;
				OnPropertyChanged("VisibleItems");
			}
		}
		ObservableCollection<CMToolbarItem> _VisibleItems;

		public ToolbarVisibility Visibility
		{
			get { return _Visibility; }
			set
			{
                // The equality check keeps repeated menu clicks from rerunning OnVisibilityChanged
                // or raising PropertyChanged.
                if (_Visibility == value) return;
				_Visibility = value;
				OnVisibilityChanged();
				OnPropertyChanged("Visibility");
			}
		}
		ToolbarVisibility _Visibility;

		/// <summary>
		/// The mode to restore when the toolbar is shown again; only the Hide command writes it.
		/// </summary>
		private ToolbarVisibility OldVisibility
		{
			get { return _OldVisibility; }
			set
			{
				if (_OldVisibility == value)
					return;
				_OldVisibility = value;
				OnPropertyChanged("OldVisibility");
			}
		}
		ToolbarVisibility _OldVisibility;

		CMToolbarMenuOption IconText;
		CMToolbarMenuOption IconOnly;
		CMToolbarMenuOption Hidden;
		CMToolbarMenuOption Customize;

		CMToolbarCustomize VMCustomizeWindow;
		#endregion

		// ---------------------------------------------------------------------------
		#region Construction
		public CMToolbar()
		{
			// Initialize
			Visibility = ToolbarVisibility.IconText;
			Items = new List<CMIToolbarMenuItem>();
			ContextMenuItems = new List<CMIToolbarMenuItem>();

			BuildVisibleItems();

			// Add commands and separators
			IconText = new CMToolbarMenuOption("Icon and Text", new DelegateCommand(() => { Visibility = ToolbarVisibility.IconText; }));
			IconOnly = new CMToolbarMenuOption("Icon Only", new DelegateCommand(() => { Visibility = ToolbarVisibility.IconOnly; }));
			// One command toggles both ways: hiding stores the current mode in OldVisibility,
			// showing restores it, and the menu text flips to match.
			Hidden = new CMToolbarMenuOption("Hide Toolbar", new DelegateCommand(() =>
			{
				if (Visibility == ToolbarVisibility.Hidden)
				{
					Visibility = OldVisibility;
					Hidden.Text = "Hide Toolbar";
				}
				else
				{
					OldVisibility = Visibility;
					Visibility = ToolbarVisibility.Hidden;
					Hidden.Text = "Show Toolbar";
				}
			}))
			{
				Checkable = false
			};
			Customize = new CMToolbarMenuOption("Customize Toolbar...", new DelegateCommand(() => { OnCustomizeToolbar(); }));

			ContextMenuItems.Add(IconText);
			ContextMenuItems.Add(IconOnly);
			ContextMenuItems.Add(new CMToolbarMenuItemSeparator());
			ContextMenuItems.Add(Hidden);
			ContextMenuItems.Add(Customize);

			// Runs once the menu options exist, so the check marks match the starting mode.
			OnVisibilityChanged();
		}
		#endregion

		// -------------------------------------------------------------------
		#region AddItem
		public void AddItem(CMToolbarItem item)
		{
			// Rebuilding replaces VisibleItems with a new collection, which raises PropertyChanged
			// for it.
			Items.Add(new CMToolbarMenuItem(item));
			BuildVisibleItems();
		}
		#endregion

		// -------------------------------------------------------------------
		#region CommitDefaultToolbar
		public void CommitDefaultToolbar()
		{
			// Distinct drops repeated items. Every space item is then removed and one new one
			// added, so the palette offers exactly one space entry however many were added.
			List<CMToolbarItem> lDefaultItems = Items.Select(i => i).OfType<CMToolbarMenuItem>().Select(i => i.ToolbarItem).Distinct().ToList();
			lDefaultItems.RemoveAll(i => i is CMSpaceToolbarItem);
			lDefaultItems.Add(new CMSpaceToolbarItem());
			VMCustomizeWindow = new CMToolbarCustomize(lDefaultItems);
			// Snapshots the items shown now as the default set; the DefaultItems setter also
			// records their current alignments.
			VMCustomizeWindow.DefaultItems = VisibleItems.ToList();
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region BuildVisibleItems
		void BuildVisibleItems()
		{
			// Only wrapped toolbar items count, so entries of other CMIToolbarMenuItem types, such
			// as separators, are skipped.
			VisibleItems = new ObservableCollection<CMToolbarItem>(Items.Select(i => i).OfType<CMToolbarMenuItem>().Select(i => i.ToolbarItem).Where(i => i.Visible).ToList());
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region OnVisibilityChanged
		void OnVisibilityChanged()
		{
			// Only the two display modes carry a check mark; in Hidden mode both are unchecked.
			IconText.Checked = Visibility == ToolbarVisibility.IconText;
			IconOnly.Checked = Visibility == ToolbarVisibility.IconOnly;
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region OnCustomizeToolbar
		void OnCustomizeToolbar()
		{
			// Loads the dialog's list from the toolbar's current items, with alignment markers
			// inserted.
			VMCustomizeWindow.BuildVisibleItems(VisibleItems);
			ToolbarCustomization lWindow = new ToolbarCustomization { DataContext = VMCustomizeWindow, Owner = Application.Current.MainWindow };

			if (lWindow.ShowDialog() == true)
			{
				// Cleared and refilled rather than replaced, so bindings to this collection see
				// the change.
				VisibleItems.Clear();
				// All is used only to visit each item; the lambda returns true so the walk never
				// stops early. Every palette item is hidden first, then the ones the dialog kept
				// are shown again.
				VMCustomizeWindow.AllItems.All(i => { i.Visible = false; return true; });
				// The dialog's alignment markers are skipped, so they never reach the toolbar.
				foreach (CMToolbarItem lItem in VMCustomizeWindow.VisibleItems.Where(i => !(i is CMAlignmentToolbarItem)))
				{
					VisibleItems.Add(lItem);
					lItem.Visible = true;
				}
			}
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region INotifyPropertyChanged
		[field: NonSerialized]
		public event PropertyChangedEventHandler		PropertyChanged;
		
		public virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the handler first means a subscriber removed between the check and the call
			// cannot cause a call through null.
			PropertyChangedEventHandler lChanged = this.PropertyChanged;
			if (lChanged != null)
				lChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
