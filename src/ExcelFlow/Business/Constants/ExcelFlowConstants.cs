namespace GALREVAN.SLibrary.ExcelFlow.Business.Constants;

public static class ExcelFlowConstants
{
    /// <summary>The folder of the shipped templates, copied beside the program.</summary>
    public static readonly string FolderPath = Path.Combine(AppContext.BaseDirectory, "ExcelFlow", "Templates");
}
