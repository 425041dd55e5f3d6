/*
 * Serves as view model and drag-drop handler for the toolbar customization dialog. AllItems is the
 * palette of available items and VisibleItems the toolbar being edited, where two marker items
 * split the entries into Left, Center and Right groups. BuildVisibleItems inserts the markers from
 * each item's Alignment, and the drop rules keep the markers in place and stop items being
 * duplicated. OnOkCommand turns marker positions back into Alignment values. DefaultItems, with
 * its saved alignments, lets the default toolbar be rebuilt on request.
 */
using CMDragDrop.Wpf;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace CMControlLibrary
{
	// ---------------------------------------------------------------------------
	public class CMToolbarCustomize : DefaultDropHandler, INotifyPropertyChanged
	{
		// ---------------------------------------------------------------------------
		#region Properties
		
		public ObservableCollection<CMToolbarItem> AllItems
		{
			get { return _AllItems; }
			private set
			{
				if (Equals(_AllItems, value))
					return;
				_AllItems = value;
				OnPropertyChanged("AllItems");
			}
		}
		ObservableCollection<CMToolbarItem> _AllItems;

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

		public List<CMToolbarItem> DefaultItems
		{
			get { return _DefaultItems; }
			set
			{
				if (Equals(_DefaultItems, value))
					return;
				_DefaultItems = value;
				// The items are shared with the toolbar, so their alignments are kept as they are now.
				_DefaultAlignments = value.Select(i => i.Alignment).ToList();
				OnPropertyChanged("DefaultItems");
			}
		}
		List<CMToolbarItem> _DefaultItems;
		/// <summary>
		/// Matches DefaultItems by index; OnDefaultToolbarCommand relies on both having the same
		/// order and count.
		/// </summary>
		List<HorizontalAlignment> _DefaultAlignments;

		public ICommand CancelCommand
		{
			get { return _CancelCommand; }
			private set
			{
				if (Equals(_CancelCommand, value))
					return;
				_CancelCommand = value;
				OnPropertyChanged("CancelCommand");
			}
		}
		ICommand _CancelCommand;

		public ICommand DefaultToolbarCommand
		{
			get { return _DefaultToolbarCommand; }
			private set
			{
				if (Equals(_DefaultToolbarCommand, value))
					return;
				_DefaultToolbarCommand = value;
				OnPropertyChanged("DefaultToolbarCommand");
			}
		}
		ICommand _DefaultToolbarCommand;

		public ICommand OkCommand
		{
			get { return _OkCommand; }
			private set
			{
				if (Equals(_OkCommand, value))
					return;
				_OkCommand = value;
				OnPropertyChanged("OkCommand");
			}
		}
		ICommand _OkCommand;
		#endregion

		// ---------------------------------------------------------------------------
		#region Construction
		public CMToolbarCustomize(IEnumerable<CMToolbarItem> allItems)
		{
			// Commands are created before AllItems is filled, and each one calls one of the
			// handlers below.
			CancelCommand = new DelegateCommand(() => { OnCancelCommand(); });
			DefaultToolbarCommand = new DelegateCommand(() => { OnDefaultToolbarCommand(); });
			OkCommand = new DelegateCommand(() => { OnOkCommand(); });

			AllItems = new ObservableCollection<CMToolbarItem>(allItems);
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region BuildVisibleItems
		public void BuildVisibleItems(IEnumerable<CMToolbarItem> visibleItems)
		{
			// HorizontalAlignment orders Left, Center, Right, so sorting groups the items in
			// toolbar order. OrderBy keeps the existing order within each group.
			visibleItems = visibleItems.OrderBy(i => i.Alignment);

			// Insert alignment-markers
			List<CMToolbarItem> lVisibleItems = visibleItems.ToList();
			// LEFT goes after the last Left item, or first when there is none. Example: A Left, B
			// Center, C Right gives A, LEFT, B, C, and RIGHT then goes after B, giving A, LEFT, B,
			// RIGHT, C.
			CMToolbarItem lLeftMarker = visibleItems.LastOrDefault(i => i.Alignment == HorizontalAlignment.Left);
			int lLeftIndex = (lLeftMarker != null) ? (lVisibleItems.IndexOf(lLeftMarker) + 1) : 0;
			lVisibleItems.Insert(lLeftIndex, new CMAlignmentToolbarItem { Text = "LEFT" });
			CMToolbarItem lRightMarker = visibleItems.LastOrDefault(i => i.Alignment == HorizontalAlignment.Center);
			// The index is taken after the LEFT insertion, so it already counts that marker. With no
			// Center item the RIGHT marker follows the LEFT marker, so Right items stay Right.
			lVisibleItems.Insert((lRightMarker != null) ? (lVisibleItems.IndexOf(lRightMarker) + 1) : (lLeftIndex + 1), new CMAlignmentToolbarItem { Text = "RIGHT" });

			VisibleItems = new ObservableCollection<CMToolbarItem>(lVisibleItems);
		}
		#endregion

		// -------------------------------------------------------------------
		#region CanAcceptData
		protected override bool CanAcceptData(IDropInfo dropInfo)
		{
			// Markers can never be dragged anywhere, so the group boundaries stay in the list.
			if (dropInfo.Data is CMAlignmentToolbarItem)
				return false;
			
			// A drop on the palette is allowed only when it comes from the toolbar list, never as
			// a reorder within the palette.
			if (dropInfo.TargetCollection == AllItems)
			{
				if (dropInfo.TargetCollection == dropInfo.DragInfo.SourceCollection)
					return false;
				return base.CanAcceptData(dropInfo);
			}

			// In the toolbar list, an item already present is refused when it comes from the
			// palette. Reordering within the list, and space items, which may appear more than
			// once, go on to the base check.
			if ((((IEnumerable<object>)dropInfo.TargetCollection.Cast<CMToolbarItem>()).Contains(dropInfo.Data)) && !(dropInfo.Data is CMSpaceToolbarItem) && (dropInfo.TargetCollection != dropInfo.DragInfo.SourceCollection))
				return false;

			if (base.CanAcceptData(dropInfo))
				return true;

			return false;
		}
		#endregion

		// -------------------------------------------------------------------
		#region Drop
		public override void Drop(IDropInfo dropInfo)
		{
			// A drop on the palette only removes the dragged items from their source list, since
			// the palette already holds them. IndexOf skips any item that is not there.
			if (dropInfo.TargetCollection == AllItems)
			{
				var data = DefaultDropHandler.ExtractData(dropInfo.Data);
				System.Collections.IList collection = dropInfo.DragInfo.SourceCollection as System.Collections.IList;

				foreach (var o in data)
				{
					int index = collection.IndexOf(o);
					if (index != -1)
						collection.RemoveAt(index);
				}
			}
			else
			{
				base.Drop(dropInfo);
			}
		}
		#endregion

		// -------------------------------------------------------------------
		#region DragOver
		public override void DragOver(IDropInfo dropInfo)
		{
			// Move is set only when the data is accepted; otherwise Effects is left as it was.
			if (dropInfo.TargetCollection == AllItems)
			{
				if (CanAcceptData(dropInfo))
					dropInfo.Effects = DragDropEffects.Move;
			}
			else
			{
				base.DragOver(dropInfo);
			}
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region OnOkCommand
		void OnOkCommand()
		{
			// Items before the first marker are Left. Each marker steps the enum by one, so items
			// after LEFT become Center (1) and items after RIGHT become Right (2), the reverse of
			// BuildVisibleItems.
			HorizontalAlignment lAligment = HorizontalAlignment.Left;

			foreach (var lTI in VisibleItems)
			{
				if (lTI is CMAlignmentToolbarItem)
					lAligment = lAligment + 1;
				else
					lTI.Alignment = lAligment;
			}
			VisibleItems.ToList().RemoveAll(i => i is CMAlignmentToolbarItem);
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region OnDefaultToolbarCommand
		void OnDefaultToolbarCommand()
		{
			// Markers are rebuilt from the Alignment values the defaults had when DefaultItems was
			// set, which must come first. The items keep their current values until OK.
			List<HorizontalAlignment> lCurrent = DefaultItems.Select(i => i.Alignment).ToList();
			for (int i = 0; i < DefaultItems.Count; i++)
				DefaultItems[i].Alignment = _DefaultAlignments[i];
			BuildVisibleItems(DefaultItems);
			for (int i = 0; i < DefaultItems.Count; i++)
				DefaultItems[i].Alignment = lCurrent[i];
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region OnCancelCommand
		void OnCancelCommand()
		{
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region INotifyPropertyChanged
		[field: NonSerialized]
		public event PropertyChangedEventHandler		PropertyChanged;
		
		public virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler lChanged = this.PropertyChanged;
			if (lChanged != null)
				lChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
