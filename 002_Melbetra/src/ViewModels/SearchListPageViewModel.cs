/*
 * Drives a searchable pick list over any collection of objects. The constructor stores the objects
 * and the property names to read, then BuildCells turns each object into a cell with a key and a
 * joined description. FilterList narrows the visible cells by a text match, while sourceItemCells
 * keeps the full set. SelectItem and DeSelectItem toggle cells and keep SelectedList in step by
 * matching KeyField values against BaseList. Confirm closes the modal and hands SelectedList to
 * the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Windows.Input;
using Melbetra.Models;
using Melbetra.Views;
using Newtonsoft.Json;
using ReactiveUI;



namespace Melbetra.ViewModels
{
    public class SearchListPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Source objects, read by reflection through CollectionType; BuildCells may replace this
        /// list with a sorted copy.
        /// </summary>
        private List<object> baseList;
        /// <summary>
        /// Holds JSON-made copies of the picked objects, not the BaseList instances; passed to the
        /// confirm callback.
        /// </summary>
        private List<object> selectedList;

        public ICommand SelezionaTuttoCommand { get; set; }
        public ICommand DeselezionaTuttoCommand { get; set; }

        public List<object> BaseList
        {
            get => baseList;
            set
            {
                this.RaiseAndSetIfChanged(ref baseList, value);
            }
        }

        public List<object> SelectedList
        {
            get => selectedList;
            set
            {
                this.RaiseAndSetIfChanged(ref selectedList, value);
            }
        }


        /// <summary>
        /// Full cell set built once by BuildCells. ListItemCells is this same list or a filtered
        /// subset holding the same cell objects, so setting IsSelected on a visible cell also
        /// changes it here.
        /// </summary>
        List<SearchListCellModel> sourceItemCells;

        private List<SearchListCellModel> listItemCells;

        public List<SearchListCellModel> ListItemCells
        {
            get => listItemCells;
            set
            {
                this.RaiseAndSetIfChanged(ref listItemCells, value);
            }
        }
        /// <summary>
        /// Property names read from each object; their ToString values are joined with spaces, so
        /// Code 7 and Name "Rome" give the description "7 Rome".
        /// </summary>
        private List<string> DescFields { get; set; }

        /// <summary>
        /// Property whose ToString value becomes the cell key; ids given to SelectItem and
        /// DeSelectItem are compared with it using ordinal string Equals.
        /// </summary>
        private string KeyField { get; set; }

        /// <summary>
        /// Optional; null, empty or whitespace keeps BaseList in its given order.
        /// </summary>
        private string OrderField { get; set; }
        public ICommand Confirm { get; set; }

        public bool ShowCloseIcon { get; set; }



        private bool isSaveButtonVisible;

        public bool IsSaveButtonVisible
        {
            get => isSaveButtonVisible;
            set => this.RaiseAndSetIfChanged(ref isSaveButtonVisible, value);
        }


        private bool showSelectedList;

        public bool ShowSelectedList
        {
            get => showSelectedList;
            set => this.RaiseAndSetIfChanged(ref showSelectedList, value);
        }



        private bool showButtons;

        public bool ShowButtons
        {
            get => showButtons;
            set => this.RaiseAndSetIfChanged(ref showButtons, value);
        }

        private int itemSelected;

        /// <summary>
        /// Setting the count also rewrites Title from the formatted catalog text. It is changed
        /// only in Multi mode.
        /// </summary>
        private int ItemSelected
        {
            get => itemSelected;
            set
            {
                itemSelected = value;
                Title = string.Format(Catalog.GetValue("MultiSelectedTitle"), value);
            }
        }

        public Type CollectionType { get; set; }

        public SelectionMode CurrentSelectionMode { get; set; }

        /// <summary>
        /// BaseList, DescFields, KeyField and OrderField are stored before BuildCells runs at the
        /// end, because it reads all of them. In Multi mode, setting ItemSelected to 0 replaces
        /// SearchTitle with the count title.
        /// </summary>
        public SearchListPageViewModel(Type type,
            string SearchTitle, List<object> collection,
            SelectionMode selectionMode,
            Action<List<object>> confirmTask,
            List<string> DescFields, string KeyField, string OrderField,
            bool showBackIcon = true)
        {
            IsSaveButtonVisible = false;

            CollectionType = type;
            CurrentSelectionMode = selectionMode;

            ShowSelectedList = false;
            // The select-all and deselect-all buttons are shown only in Multi mode.
            ShowButtons = selectionMode == SelectionMode.Multi;

            BaseList = collection;
            this.DescFields = DescFields;
            this.KeyField = KeyField;
            this.OrderField = OrderField;
            Title = SearchTitle;


            if (selectionMode == SelectionMode.Multi)
            {
                ItemSelected = 0;
            }

            CloseCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await Navigator.PopModalAsync();
            });

            SelezionaTuttoCommand = ReactiveCommand.CreateFromTask(async () => { SelezionaTutto(); });
            DeselezionaTuttoCommand = ReactiveCommand.CreateFromTask(async () => { DeselezionaTutto(); });

            // The modal is popped before the callback runs, and the callback receives the same
            // SelectedList instance, not a copy.
            Confirm = ReactiveCommand.CreateFromTask(async () =>
            {
                await Navigator.PopModalAsync();
                confirmTask.Invoke(SelectedList);
            });


            // Created before any selection runs, since SelectItem calls Clear and Add on it
            // directly.
            SelectedList = new List<object>();
            ShowCloseIcon = showBackIcon;
            BuildCells();
        }
        /// <summary>
        /// Marks every cell in the full set, including cells hidden by the current filter.
        /// </summary>
        public void SelezionaTutto()
        {
            foreach (SearchListCellModel item in sourceItemCells)
            {
                item.IsSelected = true;
            }
            // SelectedList becomes a copy of baseList, not the same list instance. ItemSelected
            // and the title are not updated here.
            SelectedList = new List<object>(baseList);
            IsSaveButtonVisible = SelectedList.Count > 0;

        }

        /// <summary>
        /// Clears every cell in the full set and leaves an empty selection, which hides the save
        /// button.
        /// </summary>
        public void DeselezionaTutto()
        {
            SelectedList = new List<object>();
            foreach (SearchListCellModel item in sourceItemCells)
            {
                item.IsSelected = false;
            }
            SelectedList = new List<object>();
            IsSaveButtonVisible = SelectedList.Count > 0;

        }

        /// <summary>
        /// Null or empty restores the full set. Otherwise it keeps the cells whose description
        /// contains the query, ignoring case: "ro" matches "7 Rome". Each filter builds a new list,
        /// so ListItemCells raises its change notice.
        /// </summary>
        public void FilterList(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                ListItemCells = sourceItemCells;
                return;
            }

            var item = this.sourceItemCells.Where(i => i.Description.Contains(query, StringComparison.OrdinalIgnoreCase));

            ListItemCells = item.ToList();
        }

        private void BuildCells()
        {
            sourceItemCells = new List<SearchListCellModel>();

            // Values are read through each object's runtime type and sorted with the default
            // comparer, so the OrderField values must be comparable with one another.
            if (!string.IsNullOrWhiteSpace(OrderField))
            {
                var prop = CollectionType.GetProperty(this.OrderField);
                this.BaseList = this.BaseList.OrderBy(c => c.GetType().GetProperty(this.OrderField).GetValue(c, null)).ToList();
            }

            foreach (var item in BaseList)
            {
                var dataIn = Convert.ChangeType(item, this.CollectionType);
                // The key property's value must be non-null, since ToString is called on it
                // directly; the same holds for each DescFields value below.
                string key = dataIn.GetType().GetProperty(this.KeyField).GetValue(dataIn).ToString();

                var descList = new List<string>();


                foreach (var desc in this.DescFields)
                {
                    descList.Add((dataIn.GetType().GetProperty(desc).GetValue(dataIn)).ToString());
                }

                string des = string.Join(" ", descList);

                var itemCell = new SearchListCellModel
                {
                    Key = key,
                    Description = des,
                    IsSelected = false
                };
                sourceItemCells.Add(itemCell);

            }

            // With no filter, the visible list is the same instance as the full set.
            ListItemCells = sourceItemCells;
        }

        /// <summary>
        /// Toggles a cell by key. In Single mode any selected visible cell is cleared first and
        /// SelectedList is emptied. Tapping a different item therefore replaces the choice, and
        /// tapping the selected item again clears it and then re-selects it, so it stays chosen.
        /// </summary>
        public void SelectItem(string id)
        {
            if (CurrentSelectionMode == SelectionMode.Single)
            {
                if (ListItemCells.Any(c => c.IsSelected))
                {
                    ListItemCells.First(c => c.IsSelected).IsSelected = false;
                }
                SelectedList.Clear();
            }

            // Only visible cells are searched, so an id outside the current filter changes
            // nothing.
            var selectedItem = ListItemCells.FirstOrDefault(c => c.Key.Equals(id));

            if (selectedItem != null)
            {
                selectedItem.IsSelected = !selectedItem.IsSelected;

                if (selectedItem.IsSelected)
                {
                    foreach (var item in BaseList)
                    {
                        var dataIn = Convert.ChangeType(item, this.CollectionType);
                        string key = dataIn.GetType().GetProperty(this.KeyField).GetValue(dataIn).ToString();

                        if (key.Equals(id))
                        {
                            // Serializing and deserializing to CollectionType yields a new object,
                            // so SelectedList never shares instances with BaseList.
                            string dataString = JsonConvert.SerializeObject(dataIn);
                            object myItem = JsonConvert.DeserializeObject(dataString, CollectionType);
                            if (this.CurrentSelectionMode == SelectionMode.Multi)
                            {
                                // After two selections in Multi mode the title shows 2.
                                ItemSelected++;
                            }
                            SelectedList.Add(myItem);
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var item in BaseList)
                    {
                        var dataIn = Convert.ChangeType(item, this.CollectionType);
                        string key = dataIn.GetType().GetProperty(this.KeyField).GetValue(dataIn).ToString();

                        if (key.Equals(id))
                        {
                            string dataString = JsonConvert.SerializeObject(dataIn);
                            object myItem = JsonConvert.DeserializeObject(dataString, CollectionType);
                            // Stored items are copies, so the entry to remove is found by
                            // comparing KeyField values, not references.
                            if (SelectedList.Count > 0)
                            {
                                var index = -1;
                                for (int i = 0; i < SelectedList.Count; i++)
                                {
                                    var myDataIn = Convert.ChangeType(SelectedList[i], this.CollectionType);
                                    string myKey = myDataIn.GetType().GetProperty(this.KeyField).GetValue(myDataIn).ToString();
                                    if (key.Equals(myKey))
                                    {
                                        index = i;
                                        break;
                                    }
                                }
                                if (index > -1)
                                {
                                    // The count drops only when a matching entry was found,
                                    // keeping it equal to the number of entries added.
                                    ItemSelected--;
                                    SelectedList.RemoveAt(index);
                                }
                            }

                            break;
                        }
                    }
                }

                // The save button stays visible while at least one item is selected.
                IsSaveButtonVisible = SelectedList.Count > 0;
            }

        }

        public void DeSelectItem(string id)
        {
            // First throws InvalidOperationException if no visible cell has this key.
            ListItemCells.First(c => c.Key.Equals(id)).IsSelected = false;
            SearchListCellModel searchListCellModel = ListItemCells.First(c => c.Key.Equals(id));

            // Builds a JSON copy of the matching BaseList object and removes it from SelectedList;
            // List.Remove matches by the type's Equals.
            foreach (var item in BaseList)
            {
                var dataIn = Convert.ChangeType(item, this.CollectionType);
                string key = dataIn.GetType().GetProperty(this.KeyField).GetValue(dataIn).ToString();

                if (key.Equals(id))
                {
                    string dataString = JsonConvert.SerializeObject(dataIn);
                    object myItem = JsonConvert.DeserializeObject(dataString, CollectionType);
                    this.SelectedList.Remove(myItem);
                    return;
                }
            }

            IsSaveButtonVisible = SelectedList.Count > 0;
        }
    }
}
