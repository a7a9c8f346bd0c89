/*
 * Decides whether a project entry is enabled, based on the static current user and active
 * workspace.
 */
using Garlelio.Shared.Extensions;
using System.Globalization;
using System.Windows.Data;
using static RenraNix.ViewModels.Base.ViewModelBase;

namespace RenraNix.Converters;

public class ProjectToIsEnabledConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Anything that is not a project, null included, stays enabled.
        if (value is not Garlelio.Shared.Model.Project project)
        {
            return true;
        }

        // With no user or no workspace, no permission can be checked, so the project is disabled.
        if (CurrentUser == null || ActiveWorkspace == null)
        {
            return false;
        }

        ModelsExtensions.GetEntityCreationPerimssion(CurrentUser, ActiveWorkspace, out _, out var canSetEntity, out _);
        // The project is disabled only when it is non-empty, has zero tasks, the workspace forces
        // tasks, and the user lacks the permission returned as the second out value.
        if (!project.IsEmptyElement() && ActiveWorkspace.workspaceSettings?.forceTasks == true && !canSetEntity && project.taskCount == 0)
        {
            return false;
        }

        return true;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new System.NotImplementedException();
    }
}
