/*
 * Question screen whose "no comment" text, when tapped, reveals the comment area, hides the tapped
 * text, focuses the comment box and asks for the soft keyboard. The layout comes from the base
 * class through FragmentId.
 */
using Android.Content;
using Android.Runtime;
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using System;
using MelbeTo.Core.ViewModels;

namespace MelbeTo.Droid.Fragments
{
    [Register("melbeto.droid.fragments.GeneralQuestionFragment")]
    public class GeneralQuestionFragment : BaseQuestionFragment<GeneralQuestionViewModel>
    {
        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_general_question; }
        }

        public override void OnViewCreated(Android.Views.View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle bundle)
        {
            var view = base.OnCreateView(inflater, container, bundle);

            // OnClick finds its views through the fragment's View, so it relies on the view this
            // method returns being the current one.
            view.FindViewById<TextView>(Resource.Id.editCommentText).Click += OnClick;

            return view;
        }

        public new GeneralQuestionViewModel ViewModel
        {
            get { return base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public void OnClick(System.Object sender, EventArgs e)
        {
            // SHOW EDITTEXT
            LinearLayout layoutEntireComment = View.FindViewById<LinearLayout>(Resource.Id.layoutEntireComment);
            LinearLayout layoutShowComment = View.FindViewById<LinearLayout>(Resource.Id.layoutShowComment);
            EditText editComment = View.FindViewById<EditText>(Resource.Id.editComment);
            TextView noComment = View.FindViewById<TextView>(Resource.Id.editCommentText);
            layoutShowComment.Visibility = Android.Views.ViewStates.Visible;
            layoutEntireComment.Visibility = Android.Views.ViewStates.Visible;
            // Invisible keeps the text's space in the layout, unlike Gone.
            noComment.Visibility = Android.Views.ViewStates.Invisible;
            // A view that is not focusable refuses RequestFocus, so this must come first.
            editComment.Focusable = true;
            editComment.RequestFocus();

            // OPEN KEYBOARD 
            Android.Views.InputMethods.InputMethodManager inputManager = (Android.Views.InputMethods.InputMethodManager)this.Context.GetSystemService(Context.InputMethodService);
            // Implicit marks the request as not made directly by the user, so the system may
            // decline or later hide the keyboard on its own.
            inputManager.ShowSoftInput(editComment, Android.Views.InputMethods.ShowFlags.Implicit);
        }
    }
}
