// Stand-in for the Android platform (no Android here): the fragment machinery shared by the
// framework fragments (Android.App.Fragment) and the AndroidX ones. A fragment follows its activity's
// state: attached and created, its view made by OnCreateView and put in its container, then started
// and resumed; removing it runs the same steps back.
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;

namespace Android.App
{
    // What the controller needs of a fragment of either kind.
    internal interface IHostedFragment
    {
        string FragmentTag { get; set; }

        int ContainerId { get; set; }

        View FragmentView { get; set; }

        int FragmentState { get; set; }

        void PerformAttach(Activity host);

        void PerformCreate();

        View PerformCreateView(LayoutInflater inflater, ViewGroup container);

        void PerformViewCreated(View view);

        void PerformStart();

        void PerformResume();

        void PerformPause();

        void PerformStop();

        void PerformDestroyView();

        void PerformDestroy();

        void PerformDetach();
    }

    internal sealed class FragmentController
    {
        private readonly Activity m_host;
        private readonly List<IHostedFragment> m_fragments = new List<IHostedFragment>();
        private readonly Dictionary<IHostedFragment, ViewGroup> m_containers = new Dictionary<IHostedFragment, ViewGroup>();
        private readonly List<System.Action> m_pending = new List<System.Action>();
        private int m_state;

        internal FragmentController(Activity host)
        {
            m_host = host;
        }

        internal IHostedFragment FindByTag(string tag)
        {
            return m_fragments.LastOrDefault(f => f.FragmentTag == tag);
        }

        // Adds a fragment to a container (found by id in the activity, or given, as a pager gives it).
        internal void Add(IHostedFragment fragment, int containerId, string tag, ViewGroup container = null)
        {
            fragment.ContainerId = containerId;
            fragment.FragmentTag = tag;
            m_fragments.Add(fragment);
            if (container != null)
            {
                m_containers[fragment] = container;
            }
            MoveToState(fragment, m_state);
        }

        internal void Replace(int containerId, IHostedFragment fragment, string tag)
        {
            foreach (IHostedFragment lOld in m_fragments.Where(f => f.ContainerId == containerId).ToList())
            {
                Remove(lOld);
            }
            Add(fragment, containerId, tag);
        }

        internal void Remove(IHostedFragment fragment)
        {
            MoveToState(fragment, -1);
            m_fragments.Remove(fragment);
            m_containers.Remove(fragment);
        }

        // A committed transaction runs on the next message, or when its activity starts, whichever
        // comes first (as Android runs pending transactions in the activity's start).
        internal void Enqueue(List<System.Action> operations)
        {
            m_pending.AddRange(operations);
            Looper.MainLooper.Post(ExecutePendingActions);
        }

        internal void ExecutePendingActions()
        {
            while (m_pending.Count > 0)
            {
                System.Action lOperation = m_pending[0];
                m_pending.RemoveAt(0);
                lOperation();
            }
        }

        internal void DispatchState(int state)
        {
            m_state = state;
            foreach (IHostedFragment lFragment in m_fragments.ToList())
            {
                MoveToState(lFragment, state);
            }
        }

        // States: -1 removed, 0 attached and created, 1 view created, 2 started, 3 resumed.
        private void MoveToState(IHostedFragment fragment, int target)
        {
            if (target >= 0 && fragment.FragmentState < 0)
            {
                fragment.PerformAttach(m_host);
                fragment.PerformCreate();
                fragment.FragmentState = 0;
            }
            if (target >= 1 && fragment.FragmentState < 1)
            {
                ViewGroup lContainer = m_containers.TryGetValue(fragment, out ViewGroup lGiven) ? lGiven : m_host.FindViewById(fragment.ContainerId) as ViewGroup;
                View lView = fragment.PerformCreateView(m_host.LayoutInflater, lContainer);
                fragment.FragmentView = lView;
                if (lView != null)
                {
                    lContainer?.AddView(lView);
                    fragment.PerformViewCreated(lView);
                }
                fragment.FragmentState = 1;
            }
            if (target >= 2 && fragment.FragmentState < 2)
            {
                fragment.PerformStart();
                fragment.FragmentState = 2;
            }
            if (target >= 3 && fragment.FragmentState < 3)
            {
                fragment.PerformResume();
                fragment.FragmentState = 3;
            }
            if (target < 3 && fragment.FragmentState == 3)
            {
                fragment.PerformPause();
                fragment.FragmentState = 2;
            }
            if (target < 2 && fragment.FragmentState == 2)
            {
                fragment.PerformStop();
                fragment.FragmentState = 1;
            }
            if (target < 0 && fragment.FragmentState >= 0)
            {
                if (fragment.FragmentView != null)
                {
                    fragment.PerformDestroyView();
                    (fragment.FragmentView.Parent as ViewGroup)?.RemoveView(fragment.FragmentView);
                    fragment.FragmentView = null;
                }
                fragment.PerformDestroy();
                fragment.PerformDetach();
                fragment.FragmentState = -1;
            }
        }
    }
}
