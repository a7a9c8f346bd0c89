/*
 * Supported browsers. NONE is 0, the default value of an unset field.
 */
namespace Garlelio.Shared.Model;

public enum BrowserType
{
    NONE = 0,
    CHROME = 1,
    EDGE = 2,
    FIREFOX = 3,
    BRAVE = 4
}
