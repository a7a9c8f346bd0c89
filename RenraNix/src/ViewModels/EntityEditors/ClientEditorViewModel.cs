/*
 * View model for the dialog that creates or edits a client. The constructor fills the currency
 * list and, when editing, copies the client's fields into bindable properties. On OK,
 * CanProceedOkButtonClick validates the email and checks for duplicate names, first in the local
 * list and then on the server. GetCreateNewOkModalResult or GetEditOkModalResult then returns the
 * client at once and finishes the server call and list updates on a background task.
 * AnyChangesMade compares the fields with the edited client and the currency code captured at
 * construction, so unsaved changes can be detected.
 */
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace RenraNix.ViewModels.EntityEditors
{
  public class ClientEditorViewModel : EntityEditorViewModelBase<Client>
  {
    private readonly IClientsHandler clientsHandler;
    private readonly ICreateProjectViewModel createProjectViewModel;
    /// <summary>
    /// Currency code of the edited client, captured once at construction, so AnyChangesMade can
    /// tell whether Currency was changed; null when creating or when no currency id matches.
    /// </summary>
    private readonly string _originalCurrencyCode;
    private readonly IProjectsHandler projectsHandler;
    private string _address;
    private string _email;
    private string _note;
    private string _currency;
    private bool _emailNotValid;
    private ObservableCollection<string> _currencies;

    protected override string EntityName => ClientCustomLabel;

    public ClientEditorViewModel(
      ICreateProjectViewModel createProjectViewModel,
      IDetailsViewModel detailsViewModel,
      IClientsHandler clientsHandler,
      IUserHandler userHandler,
      ITimeEntryHandler timeEntryHandler,
      IHttpErrorHandler httpErrorHandler,
      IDispatcherWrapper dispatcherWrapper,
      IProjectsHandler projectsHandler,
      Client editedClient = null)
      : base(userHandler, detailsViewModel, timeEntryHandler, httpErrorHandler, dispatcherWrapper, editedClient)
    {
      this.clientsHandler = clientsHandler;
      this.createProjectViewModel = createProjectViewModel;
      this.projectsHandler = projectsHandler;
      // The picker binds to currency codes only; the id is looked up again by code when saving.
      Currencies = new ObservableCollection<string>(((IEnumerable<Currency>) DetailsViewModel.TimeTrackerViewModel.Currencies).Select(x => x.code).ToList());
      _originalCurrencyCode = DetailsViewModel?.TimeTrackerViewModel?.Currencies?.FirstOrDefault(x => ((EditEntity?.currencyId) ?? null) == x.id)?.code;
      if (IsEdit)
      {
        Name = editedClient.name;
        Currency = DetailsViewModel.TimeTrackerViewModel.Currencies.FirstOrDefault(x => ((editedClient.currencyId) ?? null) == x.id)?.code;
        Email = editedClient.email;
        Note = editedClient.note;
        Address = editedClient.address;
      }
    }

    public string Address
    {
      get => _address;
      set => SetProperty(ref _address, value);
    }

    public string Email
    {
      get => _email;
      set => SetProperty(ref _email, value);
    }

    public string Note
    {
      get => _note;
      set => SetProperty(ref _note, value);
    }

    public string Currency
    {
      get => _currency;
      set => SetProperty(ref _currency, value);
    }

    public bool EmailNotValid
    {
      get => _emailNotValid;
      set => SetProperty(ref _emailNotValid, value);
    }

    public ObservableCollection<string> Currencies
    {
      get => _currencies;
      set => SetProperty(ref _currencies, value);
    }

    /// <summary>
    /// Returns false to keep the dialog open; a local name clash sets EntityAlreadyExists, and any
    /// exception is logged and also returns false.
    /// </summary>
    protected override async Task<bool> CanProceedOkButtonClick()
    {
      try
      {
        // Clears flags from a previous attempt so a corrected entry is not rejected by a stale
        // result.
        EmailNotValid = false;
        EntityAlreadyExists = false;
        if (IsEdit && !string.IsNullOrWhiteSpace(Email) && !StringUtil.IsValidEmail(Email))
        {
          EmailNotValid = true;
          return false;
        }
        // Keeping the same name while editing must not count as a clash with the client itself.
        if (IsEdit && EditEntity.name == TrimmedName)
          return true;
        // Exact, case-sensitive match on the trimmed name; "Acme" and "acme" are treated as
        // different clients.
        Client client = clientsHandler.Clients?.FirstOrDefault(x => x.name.Equals(TrimmedName));
        string alreadyExistsMessage = "Client with name '" + TrimmedName + "' already exists. Please, choose another one.";
        if (client != null)
        {
          GarlelioLogger.AddError(null, alreadyExistsMessage);
          EntityAlreadyExists = true;
          return false;
        }
        // Offline this check yields false, so only the local list guards against duplicates.
        if (!await CheckIfClientAlreadyExistsOnServerAsync())
        {
          return true;
        }
        GarlelioLogger.AddInfo(alreadyExistsMessage);
        return false;
      }
      catch (Exception e)
      {
        GarlelioLogger.AddError(e, $"Client exists check failed for client name {TrimmedName}");
        return false;
      }
    }

    protected override Task<DialogResult<Client>> GetCreateNewOkModalResult()
    {
      try
      {
        // Starts with a locally generated id and the first currency in the list; online, the id is
        // replaced by the one returned from AddOrUpdateClientAsync.
        var client = new Client
        {
          id = IdUtil.GenerateIdForNewOfflineEntry(),
          name = TrimmedName,
          workspaceId = ViewModelBase.ActiveWorkspace.id,
          currencyId = DetailsViewModel.TimeTrackerViewModel.Currencies[0].id
        };
        Task addClientTask = Task.CompletedTask;
        if (ViewModelBase._isOffline)
          client.SetSaveOperation(SaveOperation.INSERT);
        else
          addClientTask = Task.Run(async () => client.id = await clientsHandler.AddOrUpdateClientAsync(client));
        // Not awaited: the dialog result is returned with this same client object before the
        // server call ends, so its id may still change afterwards.
        Task.Run(async () =>
        {
          try
          {
            await addClientTask;
            // The project dialog's client collection is bound to the UI, so it is changed through
            // the dispatcher.
            await DispatcherWrapper.InvokeAsync(Application.Current, (Action) (() => createProjectViewModel.Clients.Add(client)));
            createProjectViewModel.SelectedClient = client;
            clientsHandler.Clients?.Add(client);
            GarlelioLogger.AddInfo($"Client with name {TrimmedName} successfully added!");
            ShowEntityUpdatedSnackbarMessage();
          }
          catch (Exception e)
          {
            // HttpWrapperException is not logged here; other failures are logged, and the client
            // is then not added to any list.
            if (!(e is HttpWrapperException))
            {
              GarlelioLogger.AddError(e);
            }
          }
        });
        return Task.FromResult(new DialogResult<Client>(client, false));
      }
      catch (Exception e)
      {
        GarlelioLogger.AddError(e);
        return Task.FromResult(new DialogResult<Client>(null, false));
      }
    }

    protected override Task<DialogResult<Client>> GetEditOkModalResult()
    {
      try
      {
        // Mutates the edited client in place, so objects holding the same reference see the new
        // values before the server confirms them.
        EditEntity.name = TrimmedName;
        EditEntity.address = Address;
        EditEntity.note = Note;
        // Blank email is stored as null, matching the normalization in AnyChangesMade.
        EditEntity.email = string.IsNullOrWhiteSpace(Email) ? null : Email;
        // An empty selection clears the currency; a code not in the list also yields null through
        // the null-conditional id lookup.
        EditEntity.currencyId = string.IsNullOrEmpty(Currency) ? null : DetailsViewModel.TimeTrackerViewModel.Currencies.FirstOrDefault(x => x.code == Currency)?.id;
        Task updateClientTask = Task.CompletedTask;
        if (!ViewModelBase._isOffline)
          updateClientTask = Task.Run(async () => await clientsHandler.AddOrUpdateClientAsync(EditEntity));
        Task.Run((Func<Task>) (async () =>
        {
          try
          {
            await updateClientTask;
            // Handlers are notified only after the update task finishes, so a failed server update
            // skips them and goes to the catch.
            TimeEntryHandler.ClientUpdated(EditEntity);
            projectsHandler.ClientUpdated(EditEntity);
            clientsHandler.ClientUpdated(EditEntity);
            await DispatcherWrapper.InvokeAsync(Application.Current, (Func<Task>) (async () =>
            {
              createProjectViewModel.Clients.FirstOrDefault(x => x.id == EditEntity.id)?.UpdateClientProperties(EditEntity);
              Project selectedProject = DetailsViewModel.GetSelectedProject();
              // Clearing and then restoring the selected project around the refresh makes the view
              // re-read the project, including its updated client.
              await DetailsViewModel.SetSelectedProjectAsync(null, false);
              DetailsViewModel.RefreshProjectsListCollectionView();
              await DetailsViewModel.SetSelectedProjectAsync(selectedProject, false);
            }));
            ShowEntityUpdatedSnackbarMessage();
            GarlelioLogger.AddInfo("Client successfully updated! New client name:" + TrimmedName);
          }
          catch (Exception e)
          {
            if (!(e is HttpWrapperException))
            {
              GarlelioLogger.AddError(e);
            }
            // Any failure in the update chain closes the time tracking window.
            await GarlelioWindow.CloseRenraNixSafeAsync(new GarlelioWindowEnum[2]
            {
              GarlelioWindowEnum.TIME_TRACKING,
              GarlelioWindowEnum.TIME_TRACKING
            });
          }
        }));
        return Task.FromResult(new DialogResult<Client>(EditEntity, false));
      }
      catch (Exception e)
      {
        GarlelioLogger.AddError(e);
        return Task.FromResult(new DialogResult<Client>(null, false));
      }
    }

    /// <summary>
    /// A name made only of whitespace keeps OK disabled even when other fields changed.
    /// </summary>
    protected override bool IsOkButtonEnabled() => HasChangesToSave && !string.IsNullOrWhiteSpace(TrimmedName);

    protected override bool AnyChangesMade()
    {
      // Without an edited client (create mode) this always reports no changes.
      if (EditEntity == null)
      {
        return false;
      }

      // Any single differing field counts as a change; email "  " against stored null is equal
      // because blanks become null first.
      return !(
        StringUtil.AreEqual(EditEntity.name, TrimmedName) &&
        StringUtil.AreEqual(
        EditEntity.email,
        string.IsNullOrWhiteSpace(Email) ? null : Email)&&
        StringUtil.AreEqual(EditEntity.note, Note) &&
        StringUtil.AreEqual(EditEntity.address, Address) &&
        StringUtil.AreEqual(_originalCurrencyCode, Currency));
    }

    private void AddClientToList(Client client)
    {
      // Matches by name, so a client already listed under the same name is not added twice.
      clientsHandler.Clients?.AddIfNotExists(client, (c1, c2) => c1?.name == c2?.name);
      createProjectViewModel.Clients?.AddIfNotExists(client, (c1, c2) => c1?.name == c2?.name);
    }

    /// <summary>
    /// Returns true when the server has a client with this name in the active workspace; that
    /// client, if not archived, is also merged into the local lists.
    /// </summary>
    private async Task<bool> CheckIfClientAlreadyExistsOnServerAsync()
    {
      if (ViewModelBase._isOffline)
      {
        return false;
      }

      // The name is URL-encoded because it is sent as part of the request.
      string urlEncoded = StringUtil.UrlEncode(TrimmedName);

      string asID = ViewModelBase.ActiveWorkspace.id;
      
      Client client = await UserHandler.GetClientByName(
        urlEncoded,
        asID,
        ViewModelBase.CreateDefaultApiConfigData(HttpErrorHandler));

      if (client == null)
      {
        return false;
      }

      EntityAlreadyExists = true;

      // Archived clients still block the name but are not shown in the pickers.
      if (!client.archived)
      {
        AddClientToList(client);
      }

      return true;
    }
  }
}
