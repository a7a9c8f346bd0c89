/*
 * Lets an implementer be told the name of a newly applied theme.
 */
namespace RenraNix.ViewModels.Interfaces
{
	public interface IThemeAware
	{
		void ThemeChanged(string theme);
	}
}
