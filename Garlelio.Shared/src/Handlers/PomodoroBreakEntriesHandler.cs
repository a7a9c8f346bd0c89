/*
 * Records which time-entry ids are pomodoro breaks, stored with their user and workspace in a
 * repository, so IsPomodoroBreakEntry can answer for a single id. Single adds call the repository
 * directly. Batch adds run in one unit-of-work transaction and pass its context to every check and
 * add. Records are removed either by user and workspace pair or by a list of ids.
 */
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.EFRepositories;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq.Expressions;

namespace Garlelio.Shared.Handlers
{
    public class PomodoroBreakEntriesHandler : IPomodoroBreakEntriesHandler
    {
        private IPomodoroBreakEntryRepositoryEF _pomodoroBreakEntryRepository;
        private IUnitOfWork _unitOfWork;

        public PomodoroBreakEntriesHandler(IPomodoroBreakEntryRepositoryEF pomodoroBreakEntryRepository, IUnitOfWork unitOfWork)
        {
            _pomodoroBreakEntryRepository = pomodoroBreakEntryRepository;
            _unitOfWork = unitOfWork;
        }

        public void AddPomodoroBreakEntry(PomodoroBreakEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            // A null entry is ignored, but a blank id throws.
            if (string.IsNullOrWhiteSpace(entry.id))
            {
                throw new ArgumentNullException("Id for PomodoroBreakEntry cannot be null or empty string");
            }

            // An id that already exists makes the call a no-op, so adding the same entry twice
            // stores it once.
            if (_pomodoroBreakEntryRepository.Exists(x => x.id == entry.id))
            {
                return;
            }

            _pomodoroBreakEntryRepository.Add(entry);
        }

        public void AddPomodoroBreakEntries(string userId, string workspaceId, params string[] entriesIds)
        {
            if (string.IsNullOrWhiteSpace(userId) || string.IsNullOrWhiteSpace(workspaceId) || entriesIds == null || entriesIds.Length <= 0)
            {
                return;
            }

            // Blank ids in the array are skipped. Each existence check and add uses the
            // transaction's context, and the whole batch shares the given user and workspace ids.
            _unitOfWork.ExecuteInTransaction((context) =>
            {
                for (int i = 0; i < entriesIds.Length; ++i)
                {
                    if (!string.IsNullOrWhiteSpace(entriesIds[i]) && !_pomodoroBreakEntryRepository.Exists(x => x.id == entriesIds[i], context))
                    {
                        _pomodoroBreakEntryRepository.Add(new PomodoroBreakEntry(entriesIds[i], userId, workspaceId), context);
                    }
                }
            });
        }

        public bool IsPomodoroBreakEntry(string entryId)
        {
            if (string.IsNullOrWhiteSpace(entryId))
            {
                return false;
            }

            // A blank id returns false without querying the repository.
            return _pomodoroBreakEntryRepository.Exists(x => x.id == entryId);
        }

        public void RemoveAllPomodoroBreakEntriesIds(string userId, string workspaceId)
        {
            // Deletes every record for the user and workspace pair; the arguments are not checked
            // here.
            _pomodoroBreakEntryRepository.Delete(x => x.UserId == userId && x.WorkspaceId == workspaceId);
        }

        public void RemovePomodoroBreakEntry(params string[] entryIds)
        {
            if (entryIds == null || entryIds.Length <= 0)
            {
                return;
            }

            // Deletes each record whose id appears in entryIds; a null or empty array returns
            // before any delete.
            _pomodoroBreakEntryRepository.Delete(x => entryIds.Contains(x.id));
        }
    }
}
