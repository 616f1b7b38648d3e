/*
 * An empty class in the model namespace with no state.
 */
namespace LanvoLixApp.Model;

public class ReportViewModel
{
}
