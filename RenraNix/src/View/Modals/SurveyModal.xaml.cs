/*
 * Modal returning SurveyPostData that only attaches the survey view model and loads its XAML.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model.Survey;

using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;

namespace RenraNix.View.Modals;

public partial class SurveyModal : ModalViewBase<SurveyPostData>
{
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.SURVEY_MODAL;

    public SurveyModal(SurveyViewModel surveyViewModel)
        : base(surveyViewModel)
    {
        InitializeComponent();
    }
}
