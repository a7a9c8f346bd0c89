/*
 * Reports whether a bound combo-box entity may be edited, returning a bool rather than a
 * Visibility. A project is checked against the project-manager role held in the local data
 * handler's container, while other models only need to be non-empty.
 */
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model.Base;
using Microsoft.Extensions.DependencyInjection;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Project = Garlelio.Shared.Model.Project;

namespace RenraNix.Converters;

public class ComboBoxEntityToEditIsVisibleConverter : IValueConverter
{
    #region Private

    private ILocalDataHandler _localDataHandler;

    /// <summary>
    /// The handler is resolved from App.ServiceProvider on first read and then reused, so the
    /// provider must already be built before the first conversion.
    /// </summary>
    private ILocalDataHandler LocalDataHandler
    {
        get
        {
            _localDataHandler ??= App.ServiceProvider.GetRequiredService<ILocalDataHandler>();

            return _localDataHandler;
        }
    }

    #endregion Private

    #region Public

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // When the project is empty or the role is not found, the value falls through to the
        // BaseModel test below, provided Project is a BaseModel.
        if (value is Project project
            && !project.IsEmptyElement()
            && LocalDataHandler.DataContainer.Roles.HasRole(nameof(RoleType.PROJECT_MANAGER), out var projectManagerRole))
        {
            // The result is whether the role's entities include this project's id.
            return projectManagerRole.HasEntityInRoleEntities(project.id);
        }
        else if (value is BaseModel baseModel)
        {
            return !baseModel.IsEmptyElement();
        }

        // Null and every other type give false.
        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    #endregion Public
}
