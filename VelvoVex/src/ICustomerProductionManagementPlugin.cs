/*
 * Declares a plugin contract that holds a VDispenser in Drv. It exposes read-only booleans next to
 * the fill-up report, dispensed-formula report and background-operation methods, and it has an
 * Initialize entry point. GetPOSQueueItems maps a list of text lines to a list of untyped objects,
 * so each returned item must be cast by the caller.
 */
using System.Collections.Generic;
using VelvoVex;

namespace VelvoVex{
    public interface ICustomerProductionManagementPlugin {


        bool SendFillUpReportRequired { get; }
        bool SendDispensedFormulaReportRequired { get; }
        bool HasBackGroudOperations { get; }

        VDispenser Drv { get; set; }

        void Initialize();
        void SendFillUpReport(FillUpReportArgs pArgs);
        void SendDispensedFormulaReport(DispensedFormulaReportArgs pArgs);
        void StartBackGroundOperations();
        void StopBackGroundOperations();

        List<object> GetPOSQueueItems(List<string> pFileLines, bool pCreateSingleFormulaFiles);
    }
}
