/*
 * Describes the host that owns every open window. Windows call back into it to register
 * themselves, to enter modal state, to close or to be bound to a root object. It also relays
 * work-trail history, header updates and root-object inspection as events that the application can
 * subscribe to.
 */
namespace WECPOFLogic {
	using System;
	using System.Windows.Controls;
	using System.Collections.ObjectModel;
	using Eco.ObjectRepresentation;
	using System.Windows;

	/// <summary>
	/// application level class for windowing framework
	/// </summary>
	public interface IWECPOFWindowEnvironment {
		void BuildSkinsMenu(MenuItem ChangeSkinMenu);

		void EnterModalState(IWECPOFWin wECPOFWin, ActionInfoToUseOnOk actionExecuteOnOk, string expressionForModelOkEnable);

		/// <summary>
		/// When a window already shows the same root under the same view model, existingInstance
		/// returns it; otherwise it is null.
		/// </summary>
		void RegisterRootedWindow(IEcoObject viewmodelroot, IWECPOFWin wpw, out IWECPOFWin existingInstance);

		void ReplaceFirstAndBringSecondForward(IWECPOFWin wpw, IWECPOFWin existingInstance);

		void AddWindow(IWECPOFWin wECPOFWin);

		MenuHandling MenuHandling { get; }

		/// <summary>
		/// A true cancel means the close must not go ahead.
		/// </summary>
		void WindowIsClosing(IWECPOFWin wECPOFWin, out bool cancel);

		ResourceDictionary CurrentStyleDict { get; }

		ObservableCollection<IObject> GetDragDropObjectsList();

		void ApplyAllBindings();

		IWECPOFWin CurrentWindow();

		#region WorkTrail / Session History
		void WorkTrailInfo_Seek(string vmname);
		void WorkTrailInfo_ModalOk(string vmname);
		void WorkTrailInfo_ModalCancel(string vmname);
		void WorkTrailInfo_ExecuteAction(string vmname, Eco.Actions.Runtime.AbstractActionRuntime aa);
		void WorkTrailInfo_BringUpReport(string vmname, string reportname, IObject rootobject);
		void WorkTrailInfo_BringUpView(string vmname, IObject rootobject);
		void WorkTrailInfo_Save(string vmname);
		void WorkTrailInfo_Close(string vmname);
		void WorkTrailInfo_Cancel(string vmname);
		void WorkTrailInfo_EalAction(string vmname, string expression);
		event EventHandler<WorkTrailArgs> OnWorkTrailInfo;
		#endregion

		void NotifyHeaderUpdate(IWECPOFWin screen, StackPanel sp);

		event EventHandler<HeaderUpdateEventArgs> OnNotifyHeaderUpdate;

		/// <summary>
		/// io is passed by ref so that event subscribers can put a different root object in its
		/// place.
		/// </summary>
		void NewRootObjectInspect(IWECPOFWin screen, ref Eco.ObjectRepresentation.IEcoObject io);

		event EventHandler<NewRootObjectInspectEventArgs> OnNewRootObjectInspect;
	}

	#region Worktrail classes and interfaces
	/// <summary>
	/// Has one value per WorkTrailInfo_ method, carried as the Kind of the WorkTrailArgs raised
	/// through OnWorkTrailInfo.
	/// </summary>
	public enum WorkTrailEnum { Seek, ModalOk, ModalCancel, ExecuteAction, BringUpReport, BringUpView, Save, Close, Cancel, EalAction }
	#endregion
}
