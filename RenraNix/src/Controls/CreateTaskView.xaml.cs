/*
 * Declares the two redirect targets as an enum.
 */
using System.Windows;
using System.Windows.Controls;
using Garlelio.Shared.Helpers;
using RenraNix.Helpers;
using RenraNix.ViewModels;

namespace RenraNix.Controls;

public enum RedirectUrl
{
    ACCOUNT_SETTINGS,
    MANAGE_ORGANIZATION
}
