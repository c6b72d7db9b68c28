/*
 * Defines the contract between a view-model window and the environment that hosts it, plus a
 * factory that creates plain or report windows. The environment uses a window's root object,
 * view-model name and identity to track it, and asks the window to enter modal state, come to the
 * front or tear itself down.
 */
namespace WECPOFLogic {
	using System;
	using Eco.ObjectRepresentation;
	using Eco.Handles;

	public interface IWECPOFWin {
		void EnterModalState(ActionInfoToUseOnOk actionExecuteOnOk, string expressionForModelOkEnable);
		string ViewModelName { get; set; }
		void BringToFront(IWECPOFWindowEnvironment env);
		void RemoveFromWinEnvironment(IWECPOFWindowEnvironment wECPOFWindowEnvironment);
		IEcoObject GetRoot();
		void TearDown();
		EcoSpace GetEcoSpace();
		IExternalVariableList GetVariables();
		bool IsReport { get; }
		void SetRoot(IEcoObject viewmodelroot);
		void SaveContext();
		Guid Identity { get; }
		string ViewModelIdentity { get; }
		void InitReport(string nameofreport);
	}

	public interface IWECPOFWinFactory {
		IWECPOFWin GetNewReportWindow(EcoSpace es, string viewmodel, string nameofreport, IWECPOFWindowEnvironment env, out bool wasAccessDenied);
		IWECPOFWin GetNewWindow(EcoSpace es, string viewModelName, IWECPOFWindowEnvironment env, string additionalReadOnlyExpression, out bool wasAccessDenied, bool newWindowIsModal, IEcoObject intendedRoot);
	}
}
