// Stand-in for the ListViewDragDropManager of Josh Smith's WPF library, which no registry serves
// here: only the members this project calls. It lets the user drag a row of a ListView onto
// another row and reports the move; the owner moves the item itself.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF.JoshSmith.ServiceProviders.UI
{
    /// <summary>
    /// The library's event arguments also carry the dragged item, the items source and the drop
    /// effects; this stub carries only the two indexes.
    /// </summary>
    public class ProcessDropEventArgs<ItemType> : EventArgs
    {
        public ProcessDropEventArgs(int oldIndex, int newIndex)
        {
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public int OldIndex { get; private set; }
        public int NewIndex { get; private set; }
    }

    public class ListViewDragDropManager<ItemType>
    {
        readonly ListView _listView;
        Point _dragStart;
        int _pressedIndex = -1;
        int _draggedIndex = -1;

        public event EventHandler<ProcessDropEventArgs<ItemType>> ProcessDrop;

        public ListViewDragDropManager(ListView listView)
        {
            _listView = listView;
            _listView.AllowDrop = true;
            _listView.PreviewMouseLeftButtonDown += delegate(object sender, MouseButtonEventArgs e)
            {
                _pressedIndex = IndexOfRowAt(e.OriginalSource);
                _dragStart = e.GetPosition(_listView);
            };
            _listView.PreviewMouseMove += delegate(object sender, MouseEventArgs e)
            {
                Vector moved = e.GetPosition(_listView) - _dragStart;
                if (_pressedIndex < 0 || e.LeftButton != MouseButtonState.Pressed
                    || (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                        && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance))
                {
                    return;
                }
                _draggedIndex = _pressedIndex;
                _pressedIndex = -1;
                DragDrop.DoDragDrop(_listView, _listView.Items[_draggedIndex], DragDropEffects.Move);
                _draggedIndex = -1;
            };
            _listView.Drop += delegate(object sender, DragEventArgs e)
            {
                if (_draggedIndex < 0)
                {
                    return;
                }
                // A drop below the last row moves the item to the end.
                int newIndex = IndexOfRowAt(e.OriginalSource);
                if (newIndex < 0)
                {
                    newIndex = _listView.Items.Count - 1;
                }
                // With no ProcessDrop handler, nothing moves in this stub, whereas the library's
                // manager moves the item in its ObservableCollection itself.
                if (newIndex != _draggedIndex && ProcessDrop != null)
                {
                    ProcessDrop(this, new ProcessDropEventArgs<ItemType>(_draggedIndex, newIndex));
                }
            };
        }

        int IndexOfRowAt(object element)
        {
            DependencyObject row = ItemsControl.ContainerFromElement(_listView, element as DependencyObject);
            return row == null ? -1 : _listView.ItemContainerGenerator.IndexFromContainer(row);
        }
    }
}
