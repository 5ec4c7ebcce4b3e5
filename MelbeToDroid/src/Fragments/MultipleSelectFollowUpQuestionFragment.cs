/*
 * Follow-up question that lists the selected products in a recycler view. An ItemTouchHelper lets
 * rows be dragged up or down to reorder and swiped sideways to remove. The callback holds the view
 * model taken at view creation. Drags reorder the view model's lists, and swipes go through its
 * RemoveCommand. When the layout has no list view, none of this is attached.
 */
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V4;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid.Fragments
{
    [Register("melbeto.droid.fragments.MultipleSelectFollowUpQuestionFragment")]
    public class MultipleSelectFollowUpQuestionFragment : BaseQuestionFragment<MultipleSelectFollowUpQuestionViewModel>
    {
        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_multiple_select_follow_up_question; }
        }

        public override void OnViewCreated(Android.Views.View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle bundle)
         {
            var view = base.OnCreateView(inflater, container, bundle);
            // Null when the layout holds no followUpList view, in which case no layout manager or
            // touch handling is set.
            MvxRecyclerView recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.followUpList);

            if (recyclerView != null)
            {
                var layoutManager = new LinearLayoutManager(Activity);
                recyclerView.SetLayoutManager(layoutManager);

                var adapter = recyclerView.GetAdapter();
                var swipeHandler = new SimpleItemTouchHelperCallback(adapter, ViewModel);
                
                var itemTouchHelper = new ItemTouchHelper(swipeHandler);
                itemTouchHelper.AttachToRecyclerView(recyclerView);
                recyclerView.SetItemAnimator(new DefaultItemAnimator());
            }

			return view;
        }


        private class SimpleItemTouchHelperCallback : ItemTouchHelper.Callback
        {
            private readonly RecyclerView.Adapter _adapter;
            private MultipleSelectFollowUpQuestionViewModel _vm;

            public SimpleItemTouchHelperCallback(RecyclerView.Adapter adapter, MultipleSelectFollowUpQuestionViewModel vm)
            {
                _adapter = adapter;
                _vm = vm;
            }

            public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
            {
                // Start and End follow the layout direction, so both sideways swipes remove a row
                // in left-to-right and right-to-left layouts alike.
                int swipeDirection = ItemTouchHelper.Start | ItemTouchHelper.End;
                // Up and Down are the only drag directions, matching the vertical linear layout.
                int dragDirection = ItemTouchHelper.Up | ItemTouchHelper.Down;

                return MakeMovementFlags(dragDirection, swipeDirection);
            }

            public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
            {
                // The row moves in the view model's lists, which Remove keeps in the same order, so
                // a later swipe removes the row shown; the bound list tells the adapter. Rows of a
                // temperature list need not have a packet each, so there only the rows move.
                if (_vm.PacketAnswers != null && _vm.PacketAnswers.Count == _vm.SelectedProducts.Count)
                {
                    // The packet is moved by removing and then reinserting it; for example, moving
                    // row 0 to row 2 turns packets [a, b, c] into [b, c, a], the same order the
                    // product move gives.
                    var packet = _vm.PacketAnswers[viewHolder.AdapterPosition];
                    _vm.PacketAnswers.RemoveAt(viewHolder.AdapterPosition);
                    _vm.PacketAnswers.Insert(target.AdapterPosition, packet);
                }
                _vm.SelectedProducts.Move(viewHolder.AdapterPosition, target.AdapterPosition);
                // Returning true tells ItemTouchHelper the move was applied, so the drag keeps
                // following the finger.
                return true;
            }

            public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
            {
                // The swiped row's adapter position is the command's argument, so which item goes
                // is decided by the view model.
                _vm.RemoveCommand.Execute(viewHolder.AdapterPosition);
            }
        }

        public new MultipleSelectFollowUpQuestionViewModel ViewModel
        {
            get { return base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
