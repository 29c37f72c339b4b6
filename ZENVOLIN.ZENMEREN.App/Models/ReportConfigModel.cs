/*
 * Wraps report metadata from the service in bindable models. SetReports empties and refills the
 * observable Reports collection, and each ReportModel turns its parameters into ReportParamModel
 * items. The UI sets SelectedReport and each parameter's SelectedValue, and MainModel reads them
 * when it builds a request.
 */
using System.Collections.ObjectModel;
using ZENVOLIN.ZENMEREN.Domain.Models;

namespace ZENVOLIN.ZENMEREN.App.Models;

internal class ReportConfigModel
{
    public ReportConfigModel()
    {
        Reports = new ObservableCollection<ReportModel>();
    }

    public void SetReports(IEnumerable<ReportMetadata> rm)
    {
        Reports.Clear();
        foreach (var reportModel in rm.Select(x => new ReportModel(x)))
        {
            Reports.Add(reportModel);
        }
    }

    public ReportModel? SelectedReport { get; set; }

    public ObservableCollection<ReportModel> Reports { get; }
}

internal class ReportModel
{
    public ReportModel(ReportMetadata reportMetadata)
    {
        Id = reportMetadata.Id;
        Title = reportMetadata.Title;
        Params = reportMetadata.Params.Select(x => new ReportParamModel(x)).ToList();
    }

    public string Id { get; set; }

    public string Title { get; set; }

    public IEnumerable<ReportParamModel> Params { get; set; }
}

internal class ReportParamModel
{
    public ReportParamModel(ReportParam param)
    {
        Id = param.Id;
        Name = param.Name;
        // Values are copied into a new array, so later changes to the source sequence do not reach
        // this model.
        ParamValues = param.ParamValues.ToArray();
    }

    public string Id { get; }

    public string Name { get; }

    /// <summary>
    /// Starts null; GenerateReport expects it to be set before processing.
    /// </summary>
    public ReportParamValue? SelectedValue { get; set; }

    public IEnumerable<ReportParamValue> ParamValues { get; }
}
