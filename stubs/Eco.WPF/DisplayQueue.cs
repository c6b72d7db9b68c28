// Stand-in for the modelling framework: the WPF display queue, the seeker search and the object data provider, written from their callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;
using Eco.Handles;
using Eco.ObjectRepresentation;
using Eco.Services;
using Eco.ViewModel.Runtime;

namespace Eco.WPF
{
    /// <summary>Something that wants to run when the UI is idle.</summary>
    public interface INotifyOnIdle
    {
        void NotifyOnIdle();
    }

    /// <summary>Turns on the dequeuing of the display queue at the dispatcher's idle time.</summary>
    public static class WPFDequeuer
    {
        public static bool Active { get; set; }
    }

    /// <summary>Queues INotifyOnIdle items; DisplayAll runs them in order. With WPFDequeuer active, adding schedules a DisplayAll at idle time.</summary>
    public static class DisplayQueue
    {
        static readonly Queue<INotifyOnIdle> _queue = new Queue<INotifyOnIdle>();
        static bool _scheduled;

        public static void Add(INotifyOnIdle item)
        {
            _queue.Enqueue(item);
            if (WPFDequeuer.Active && !_scheduled)
            {
                _scheduled = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(DisplayAll));
            }
        }

        public static void DisplayAll()
        {
            _scheduled = false;
            while (_queue.Count > 0)
                _queue.Dequeue().NotifyOnIdle();
        }
    }

    /// <summary>Runs its action through the display queue.</summary>
    public class DisplayQueueThis : INotifyOnIdle
    {
        readonly Action _action;

        public DisplayQueueThis(Action action)
        {
            _action = action;
            DisplayQueue.Add(this);
        }

        public void NotifyOnIdle()
        {
            _action();
        }
    }

    /// <summary>
    /// The seeker search. There is no OCL engine to apply the seek expressions, so the search gives the loaded
    /// objects of the result list's class, up to maxResults, in the view model's vSeekerResult list.
    /// </summary>
    public static class SearchLogic
    {
        public static void ExecuteSearch(EcoSpace es, ViewModel.Runtime.ViewModel vm, ref int searchbatch, ref List<object> oldseekvalues, out List<ViewModelClass> seekerVMCInEffect, int maxResults)
        {
            seekerVMCInEffect = vm.AllViewModelClasses.Values.Where(c => c.UsedForSeekerColumns).ToList();
            if (oldseekvalues == null)
                oldseekvalues = new List<object>();
            IObjectList result = vm.GetOclVariableValueFromName("vSeekerResult") as IObjectList;
            if (result == null)
                return;
            result.Clear();
            foreach (IObject o in es.GetExtentService().AllLoadedInstances(result.UmlClass.Name).Take(maxResults))
                result.Add(o);
        }
    }

    /// <summary>A binding source giving the current object of a handle.</summary>
    public class EcoObjectDataProvider : DataSourceProvider
    {
        readonly ExpressionHandle _handle;

        public EcoObjectDataProvider(ExpressionHandle handle)
        {
            _handle = handle;
        }

        protected override void BeginQuery()
        {
            OnQueryFinished(_handle.GetList().Count > 0 ? _handle.GetList()[0] : null);
        }
    }
}
