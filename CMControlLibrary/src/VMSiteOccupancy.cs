using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using CymeTec;

namespace CMControlLibrary
{
    /// <summary>
    /// Wrapper for occupancy with actions relating to adjusting occupancy for adding and removing a wrapped
    /// occupancy property type that implements <see cref="IVMOccupant"/>.
    /// </summary>
    /// <typeparam name="T">Occupancy must implement <see cref="IVMOccupant"/>, because it updates the occupancy
    /// of the models that are passed in.</typeparam>
    public class VMSiteOccupancy<T> : INotifyPropertyChanged where T : IVMOccupant
    {
        #region STATE_FIELDS

        #region NUMERIC/BOOL_PROPERTIES

        private ObservableCollection<T> occupancy;

        private T selectedOccupancy;

        private bool lockOccupancyTotal;

        #endregion

        #region ICOMMAND_PROPERTIES

        private ICommand equalizeOccupanciesCommand;

        private ICommand zeroOccupanciesCommand;

        private ICommand addNewOccupantCommand;

        private ICommand deleteOccupantCommand;
        
        #endregion

        #endregion

        #region GLOBAL_FIELDS

        /// <summary>
        /// When set, equalizing spreads this total. When null, the current sum is spread instead.
        /// </summary>
        private double? MaxOccupancy;

        /// <summary>
        /// Factory for new occupants. When null, AddOccupant(string) and the add command do
        /// nothing.
        /// </summary>
        private Func<T> AddOccupantBlock;

        /// <summary>
        /// True while this class writes shares itself, so the per-site handler ignores those writes
        /// and does not recurse.
        /// </summary>
        private bool IgnoreOccupancyChanges;

        #endregion

        #region EVENT_HANDLERS

        #region PROPERTY_CHANGED_EVENT_HANDLERS

        /// <summary>
        /// Keeps subscribers out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #endregion

        #region GLOBAL_PROPERTY_ACCESSORS

        /// <summary>
        /// The occupants whose occupancy is managed.
        /// </summary>
        public ObservableCollection<T> Occupancy
        {
            get { return occupancy; }
            set
            {
                if (Equals(occupancy, value)) return;
                // The old occupants no longer redistribute into this view model.
                if (occupancy != null)
                    foreach (var site in occupancy)
                        (site as INotifyPropertyChanged).PropertyChanged -= SiteOccupancy_PropertyChanged;
                occupancy = value;
                // Subscribes to change notifications from every occupant in the new collection.
                OnPropertyChanged("TotalOccupancy");
                OnOccupancyChanged();
                OnPropertyChanged("Occupancy");
            }
        }

        /// <summary>
        /// The selected occupant in <see cref="Occupancy"/>.
        /// </summary>
        public T SelectedOccupancy
        {
            get { return selectedOccupancy; }
            set
            {
                if (Equals(selectedOccupancy, value)) return;
                selectedOccupancy = value;
                OnSelectedOccupancyChanged();
                OnPropertyChanged("SelectedOccupancy");
            }
        }

        /// <summary>
        /// The total of the <see cref="Occupancy"/> percentages.
        /// </summary>
        public double TotalOccupancy { get { return Occupancy.Sum(o => o.Occupancy); } }

        /// <summary>
        /// If <see cref="TotalOccupancy"/> should be maintained or not
        /// when adding an additional Site.
        /// </summary>
        public bool LockOccupancyTotal
        {
            get { return lockOccupancyTotal; }
            set
            {
                if (lockOccupancyTotal == value) return;
                lockOccupancyTotal = value;
                OnPropertyChanged("LockOccupancyTotal");
            }
        }  

        #endregion

        #region COMMAND_ACCESSORS

        public ICommand EqualizeOccupanciesCommand
        {
            get { return equalizeOccupanciesCommand; }
            private set
            {
                if (Equals(equalizeOccupanciesCommand, value))
                    return;

                equalizeOccupanciesCommand = value;
                OnPropertyChanged("EqualizeOccupanciesCommand");
            }
        }

        public ICommand ZeroOccupanciesCommand
        {
            get { return zeroOccupanciesCommand; }
            private set
            {
                if (Equals(zeroOccupanciesCommand, value))
                    return;

                zeroOccupanciesCommand = value;
                OnPropertyChanged("ZeroOccupanciesCommand");
            }
        }

        public ICommand AddNewOccupantCommand
        {
            get { return addNewOccupantCommand; }
            private set
            {
                if (Equals(addNewOccupantCommand, value))
                    return;

                addNewOccupantCommand = value;
                OnPropertyChanged("AddNewOccupantCommand");
            }
        }

        public ICommand DeleteOccupantCommand
        {
            get { return deleteOccupantCommand; }
            private set
            {
                if (Equals(deleteOccupantCommand, value))
                    return;

                deleteOccupantCommand = value;
                OnPropertyChanged("DeleteOccupantCommand");
            }
        }
        
        #endregion
        
        #region MAIN_METHODS

        /// <param name="occupancy">Initial occupancy collection.</param>
        /// <param name="maxOccupancy">Total to distribute when equalizing; when null the current total is used.</param>
        /// <param name="addOccupant">Func that returns a new occupant to add.</param>
        public VMSiteOccupancy(IList<T> occupancy, double? maxOccupancy = null, Func<T> addOccupant = null)
        {
            // Goes through the property setter so each initial occupant gets subscribed.
            Occupancy = new ObservableCollection<T>(occupancy);
            // Locked by default, so an edit to one site is balanced against the others.
            LockOccupancyTotal = true;
            EqualizeOccupanciesCommand = new DelegateCommand(EqualizeOccupancies);
            ZeroOccupanciesCommand = new DelegateCommand(ZeroOccupancies);
            AddNewOccupantCommand = new DelegateCommand(AddNewOccupant);
            // Delete is enabled only while something is selected. Selection changes refresh this
            // state.
            DeleteOccupantCommand = new DelegateCommand(DeleteOccupant, () => SelectedOccupancy != null && Occupancy.Count() > 0);
            MaxOccupancy = maxOccupancy;
            AddOccupantBlock = addOccupant;
        }

        #endregion

        #region SERVICE_METHODS

        #region PUBLIC_METHODS

        /// <summary>
        /// Add option to add a site in code.
        /// </summary>
        /// <param name="newOccupant">The site to add.</param>
        public void AddOccupant(T newOccupant)
        {
            // Seeds a total of 1 when the list is empty. Equalizing then spreads the existing
            // total, e.g. two sites at 0.5 plus a new one give 1/3 each.
            var initialOccupation = Occupancy.Count() == 0 ? 1 : 0;
            // Set before subscribing, so this write does not trigger redistribution.
            newOccupant.Occupancy = initialOccupation;
            (newOccupant as INotifyPropertyChanged).PropertyChanged += SiteOccupancy_PropertyChanged;
            Occupancy.Add(newOccupant);
            EqualizeOccupancies();
        }

        /// <summary>
        /// Create a new site with the given name and add it.
        /// </summary>
        /// <param name="name">Name of the site to add.</param>
        public void AddOccupant(string name)
        {
            if (AddOccupantBlock != null)
            {
                var newOccupant = AddOccupantBlock();
                newOccupant.Site = name;
                var initialOccupation = Occupancy.Count() == 0 ? 1 : 0;
                newOccupant.Occupancy = initialOccupation;
                (newOccupant as INotifyPropertyChanged).PropertyChanged += SiteOccupancy_PropertyChanged;
                Occupancy.Add(newOccupant);
                EqualizeOccupancies();
            }
        }

        /// <summary>
        /// Search <see cref="Occupancy"/> for <paramref name="occupant"/> and remove it.
        /// </summary>
        /// <param name="occupant">Occupant to delete in <see cref="Occupancy"/> list.</param>
        public void DeleteOccupant(T occupant)
        {
            // Matches by reference and makes the match the selection, which the parameterless
            // delete then removes.
            SelectedOccupancy = Occupancy.Where(o => ((object)o == (object)occupant)).FirstOrDefault();
            DeleteOccupant();
        }

        public void Equalize()
        { EqualizeOccupancies(); }

        public void Zero()
        { ZeroOccupancies(); }

        #endregion PUBLIC_METHODS

        #region INTERNAL_EVENTS

        private void OnOccupancyChanged()
        {
            foreach (var site in Occupancy)
            {
                (site as INotifyPropertyChanged).PropertyChanged += SiteOccupancy_PropertyChanged;
            }
        }

        /// <summary>
        /// Keeps the total of all shares at the maximum (1 when none is given) when one site's
        /// share is edited by spreading the difference over the other sites.
        /// </summary>
        private void SiteOccupancy_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IgnoreOccupancyChanges && e.PropertyName.Equals("Occupancy"))
            {
                this.IgnoreOccupancyChanges = true;

                // The sender must be a T, otherwise the cast throws.
                var changedOccupant = (T)sender;
                var occupancyChange = (MaxOccupancy.HasValue ? MaxOccupancy.Value : 1) - changedOccupant.Occupancy;

                // Add the additional occupancy from the changed site to the remaining percentages.
                // Do not sum with changed site object occupancy.
                var occupantsToUpdate = Occupancy.Where(o => (object)o != (object)changedOccupant);
                // Equals the sum of all shares minus the maximum. Example: 0.5, 0.3, 0.2 with the first
                // raised to 0.7 gives 0.5 - 0.3 = 0.2, so the others drop to 0.2 and 0.1.
                var tilFilledBy = occupantsToUpdate.Sum(o => o.Occupancy) - occupancyChange; // The total that needs to be distributed over all occupancies which do not sum to 100%.

                // When locked, a surplus is removed and a shortfall is added back. When unlocked,
                // only a total above the maximum is cut.
                if (LockOccupancyTotal || tilFilledBy > 0) DistributeOccupancy(tilFilledBy, occupantsToUpdate);
                OnPropertyChanged("TotalOccupancy");

                this.IgnoreOccupancyChanges = false;
            }
        }

        /// <summary>
        /// A Recursive method to subtract occupancy from the list of sites provided.
        /// </summary>
        private void DistributeOccupancy(double toSubtracOccupancy, IEnumerable<T> occupants)
        {
            // Subtracts the amount evenly. A negative amount adds to every site instead, which
            // never overflows.
            double overflow = 0;

            // With no occupants the division is never used, because the loop does nothing and the
            // call returns.
            toSubtracOccupancy = toSubtracOccupancy / occupants.Count();

            List<T> unzeroedOccupants = new List<T>();

            foreach (var o in occupants)
            {
                T occupant = o;
                var occupancyAdjustment = occupant.Occupancy - toSubtracOccupancy;
                // A site that would go below 0 stops at 0. Its shortfall is taken from the sites
                // still above 0 in the next round. Example: removing 0.3 from 0.1 and 0.5 gives 0
                // and 0.35, then 0.30.
                if (occupancyAdjustment < 0)
                {
                    overflow += Math.Abs(occupancyAdjustment);
                    occupant.Occupancy = 0;
                }
                else
                {
                    occupant.Occupancy = occupant.Occupancy - toSubtracOccupancy;
                    unzeroedOccupants.Add(occupant);
                }
            }
            // The recursion ends once a round zeroes no site, or when no sites are left.
            if (overflow == 0) return;
            DistributeOccupancy(overflow, unzeroedOccupants);
        }

        private void EqualizeOccupancies()
        {
            this.IgnoreOccupancyChanges = true;
            // Example: MaxOccupancy 100 over 4 sites gives 25 each. With no maximum, a total of 1
            // over 3 sites gives 1/3 each.
            var percentDistribution = (MaxOccupancy.HasValue ? MaxOccupancy.Value : TotalOccupancy) / Occupancy.Count();
            foreach (var occupant in Occupancy)
            {
                occupant.Occupancy = percentDistribution;
            }
            OnPropertyChanged("TotalOccupancy");
            this.IgnoreOccupancyChanges = false;
        }

        private void ZeroOccupancies()
        {
            this.IgnoreOccupancyChanges = true;
            // Zeroing releases the lock, so later edits only cut back a total above the maximum until
            // the lock is set again.
            LockOccupancyTotal = false;
            foreach (var occupant in Occupancy)
            {
                occupant.Occupancy = 0;
            }
            OnPropertyChanged("TotalOccupancy");
            this.IgnoreOccupancyChanges = false;
        }

        /// <summary>
        /// Add new site and equalize occupancies afterwards.
        /// </summary>
        private void AddNewOccupant()
        {
            if (AddOccupantBlock != null)
            {
                // The factory's share and Site are kept as given. With no maximum, that share
                // counts toward the total that is then spread.
                var newOccupant = AddOccupantBlock();
                (newOccupant as INotifyPropertyChanged).PropertyChanged += SiteOccupancy_PropertyChanged;
                Occupancy.Add(newOccupant);
                EqualizeOccupancies();
            }
        }

        private void OnSelectedOccupancyChanged()
        {
            ((DelegateCommandBase)DeleteOccupantCommand).RaiseCanExecuteChanged();
        }

        private void DeleteOccupant()
        {
            // The last remaining occupant is never removed. It is unsubscribed before removal so
            // it no longer triggers redistribution.
            if (Occupancy.Count() > 1)
            {
                (SelectedOccupancy as INotifyPropertyChanged).PropertyChanged -= SiteOccupancy_PropertyChanged;
                Occupancy.Remove(SelectedOccupancy);
                EqualizeOccupancies();
            }

            // If only one occupant remains, then do not lock the occupancy total.
            if (Occupancy.Count() == 1)
            {
                // A single site has nothing to balance against, so the lock is released.
                LockOccupancyTotal = false;
            }
        }

        #endregion INTERNAL_EVENTS

        #endregion SERVICE_METHODS
    }

    /// <summary>
    /// Name attached to a percent of occupancy.
    /// </summary>
    [Serializable]
    public class VMOccupant : IVMOccupant, INotifyPropertyChanged
    {
        #region APIS

        #region MEMBER_FIELDS

        private string _site;

        private double _occupancy;

        #endregion MEMBER_FIELDS

        #region PROPERTY_CHANGED_DELEGATE

        /// <summary>
        /// Subscribers such as the view model are not serialized with the occupant.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion PROPERTY_CHANGED_DELEGATE

        #region PROPERTY_ACCESSORS

        public string Site
        {
            get { return _site; }
            set
            {
                // Ordinal, case-sensitive comparison. Writing the same name raises no
                // notification.
                if (string.Equals(_site, value, StringComparison.Ordinal)) return;
                _site = value;
                OnPropertyChanged("Site");
            }
        }

        public double Occupancy
        {
            get { return _occupancy; }
            set
            {
                // Writing an identical value raises no notification, so no redistribution follows.
                if (_occupancy == value) return;
                _occupancy = value;
                OnPropertyChanged("Occupancy");
            }
        }
        #endregion PROPERTY_ACCESSORS

        #endregion APIS
    }
}
