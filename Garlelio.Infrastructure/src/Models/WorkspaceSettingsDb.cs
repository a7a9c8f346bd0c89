using System;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Infrastructure.Models
{
	public class WorkspaceSettingsDb : BaseModel
	{
		public bool ActiveBillableHours { get; set; }

		public bool ApprovalEnabled { get; set; }

		public string ApprovalPeriod { get; set; }

		public bool BreaksEnabled { get; set; }

		public string DefaultBreakProjectId { get; set; }

		public string DefaultBreakTaskId { get; set; }

		public string ProjectGroupingLabel { get; set; }

		public string ProjectLabel { get; set; }

		public string TaskLabel { get; set; }

		public string WhoCanCreateProjectsAndClients { get; set; }

		public string WhoCanCreateTags { get; set; }

		public string WhoCanCreateTasks { get; set; }

		public bool DecimalFormat { get; set; }

		public bool DefaultBillableProjects { get; set; }

		public bool ForceDescription { get; set; }

		public bool ForceProjects { get; set; }

		public bool ForceTags { get; set; }

		public bool ForceTasks { get; set; }

		public bool HighResolutionScreenshots { get; set; }

		public bool IsProjectPublicByDefault { get; set; }

		/// <summary>
		/// Nullable and copied as-is both ways, so a null survives the round trip instead of
		/// turning into DateTime.MinValue.
		/// </summary>
		public DateTime? LockTimeEntries { get; set; }

		public bool MultiFactorEnabled { get; set; }

		public string NumberFormat { get; set; }

		public bool OnlyAdminsCanChangeBillableStatus { get; set; }

		public bool OnlyAdminsCreateProject { get; set; }

		public bool OnlyAdminsCreateTag { get; set; }

		public bool OnlyAdminsCreateTask { get; set; }

		public bool ProjectFavorites { get; set; }

		public bool ScreenshotsEnabled { get; set; }

		public bool TaskBillableEnabled { get; set; }

		public bool TimeOffActive { get; set; }

		public bool RegularUserCanSeeOtherUsersTimeOff { get; set; }

		public string TimeTrackingMode { get; set; }

		/// <summary>
		/// Only the array reference is assigned in both directions, so this object and the domain
		/// model share one array and changes to its elements show in both.
		/// </summary>
		public string[] WorkingDays { get; set; }

		public bool TrackTimeDownToSecond { get; set; }

		public string TimeViewMode { get; set; }

		/// <summary>
		/// Leaves every bool false and every string, the array and the date null, and does not call
		/// IdUtil.GenerateId itself.
		/// </summary>
		public WorkspaceSettingsDb()
		{
		}

		public WorkspaceSettingsDb(WorkspaceSettings domainModel)
		{
			// A null domain model gives an instance with no id generated here and every property
			// at its default, the same as the parameterless constructor.
			if (domainModel == null)
			{
				return;
			}
			// A fresh id is generated on every conversion and none is read from the domain model,
			// so converting the same settings twice gives two records with different ids.
			base.id = IdUtil.GenerateId();
			ActiveBillableHours = domainModel.activeBillableHours;
			OnlyAdminsCanChangeBillableStatus = domainModel.onlyAdminsCanChangeBillableStatus;
			OnlyAdminsCreateProject = domainModel.onlyAdminsCreateProject;
			OnlyAdminsCreateTag = domainModel.onlyAdminsCreateTag;
			OnlyAdminsCreateTask = domainModel.onlyAdminsCreateTask;
			// A null approvalSettings counts as disabled, and the && stops before the member
			// access.
			ApprovalEnabled = domainModel.approvalSettings != null && domainModel.approvalSettings.approvalEnabled;
			ApprovalPeriod = domainModel.approvalSettings?.approvalPeriod;
			ProjectFavorites = domainModel.projectFavorites;
			DecimalFormat = domainModel.decimalFormat;
			ForceDescription = domainModel.forceDescription;
			ForceProjects = domainModel.forceProjects;
			ForceTags = domainModel.forceTags;
			ForceTasks = domainModel.forceTasks;
			NumberFormat = domainModel.numberFormat;
			HighResolutionScreenshots = domainModel.highResolutionScreenshots;
			LockTimeEntries = domainModel.lockTimeEntries;
			// Each label is null when customLabels is missing.
			ProjectLabel = domainModel.customLabels?.projectLabel;
			ProjectGroupingLabel = domainModel.customLabels?.projectGroupingLabel;
			TaskLabel = domainModel.customLabels?.taskLabel;
			WorkingDays = domainModel.workingDays;
			IsProjectPublicByDefault = domainModel.isProjectPublicByDefault;
			ScreenshotsEnabled = domainModel.screenshotsEnabled;
			TaskBillableEnabled = domainModel.taskBillableEnabled;
			TrackTimeDownToSecond = domainModel.trackTimeDownToSecond;
			MultiFactorEnabled = domainModel.multiFactorEnabled;
			TimeTrackingMode = domainModel.timeTrackingMode;
			// Example: a null breakSettings gives BreaksEnabled false and both break ids null. A
			// breakSettings with null defaultBreakEntities keeps its real breaksEnabled value, but
			// both ids are still null.
			BreaksEnabled = domainModel.breakSettings != null && domainModel.breakSettings.breaksEnabled;
			DefaultBreakProjectId = domainModel.breakSettings?.defaultBreakEntities?.projectId;
			DefaultBreakTaskId = domainModel.breakSettings?.defaultBreakEntities?.taskId;
			// Both time-off flags fall back to false when timeOff is null.
			TimeOffActive = domainModel.timeOff != null && domainModel.timeOff.active;
			RegularUserCanSeeOtherUsersTimeOff = domainModel.timeOff != null && domainModel.timeOff.regularUserCanSeeOtherUsersTimeOff;
			DefaultBillableProjects = domainModel.defaultBillableProjects;
			// The permission strings stay null when entityCreationPermissions is absent.
			WhoCanCreateProjectsAndClients = domainModel.entityCreationPermissions?.whoCanCreateProjectsAndClients;
			WhoCanCreateTags = domainModel.entityCreationPermissions?.whoCanCreateTags;
			WhoCanCreateTasks = domainModel.entityCreationPermissions?.whoCanCreateTasks;
			TimeViewMode = domainModel.timeViewMode;
		}

		/// <summary>
		/// Always creates all five nested objects, and also DefaultBreakEntities, even when their
		/// stored values are all false or null. A domain model whose approvalSettings was null
		/// therefore comes back with an ApprovalSettings whose approvalEnabled is false and
		/// approvalPeriod is null. The stored id is not copied into the result.
		/// </summary>
		public WorkspaceSettings ToDomainModel()
		{
			return new WorkspaceSettings
			{
				activeBillableHours = ActiveBillableHours,
				onlyAdminsCanChangeBillableStatus = OnlyAdminsCanChangeBillableStatus,
				onlyAdminsCreateProject = OnlyAdminsCreateProject,
				onlyAdminsCreateTag = OnlyAdminsCreateTag,
				onlyAdminsCreateTask = OnlyAdminsCreateTask,
				decimalFormat = DecimalFormat,
				defaultBillableProjects = DefaultBillableProjects,
				forceDescription = ForceDescription,
				forceProjects = ForceProjects,
				forceTags = ForceTags,
				forceTasks = ForceTasks,
				multiFactorEnabled = MultiFactorEnabled,
				numberFormat = NumberFormat,
				workingDays = WorkingDays,
				highResolutionScreenshots = HighResolutionScreenshots,
				isProjectPublicByDefault = IsProjectPublicByDefault,
				projectFavorites = ProjectFavorites,
				lockTimeEntries = LockTimeEntries,
				screenshotsEnabled = ScreenshotsEnabled,
				taskBillableEnabled = TaskBillableEnabled,
				timeTrackingMode = TimeTrackingMode,
				trackTimeDownToSecond = TrackTimeDownToSecond,
				timeViewMode = TimeViewMode,
				timeOff = new TimeOff
				{
					active = TimeOffActive,
					regularUserCanSeeOtherUsersTimeOff = RegularUserCanSeeOtherUsersTimeOff
				},
				approvalSettings = new ApprovalSettings
				{
					approvalEnabled = ApprovalEnabled,
					approvalPeriod = ApprovalPeriod
				},
				breakSettings = new BreakSettings
				{
					breaksEnabled = BreaksEnabled,
					defaultBreakEntities = new DefaultBreakEntities
					{
						projectId = DefaultBreakProjectId,
						taskId = DefaultBreakTaskId
					}
				},
				customLabels = new CustomLabels
				{
					projectGroupingLabel = ProjectGroupingLabel,
					projectLabel = ProjectLabel,
					taskLabel = TaskLabel
				},
				entityCreationPermissions = new EntityCreationPermissions
				{
					whoCanCreateProjectsAndClients = WhoCanCreateProjectsAndClients,
					whoCanCreateTags = WhoCanCreateTags,
					whoCanCreateTasks = WhoCanCreateTasks
				}
			};
		}
	}
}
