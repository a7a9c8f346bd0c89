namespace Garlelio.Shared.Repositories.Queries.Base;

/// <summary>
/// SQL operator tokens for composing query conditions.
/// </summary>
public static class DBOperators
{
    public const string AND = "AND";
    public const string OR = "OR";
    /// <summary>
    /// In SQL, BETWEEN takes two bounds joined by AND, so "Start BETWEEN 1 AND 5" needs this token
    /// and AND together.
    /// </summary>
    public const string BETWEEN = "BETWEEN";
    public const string NOT_BETWEEN = "NOT BETWEEN";
    /// <summary>
    /// IN expects a parenthesized value list, for example "Id IN ('a','b')".
    /// </summary>
    public const string IN = "IN";
    /// <summary>
    /// LIKE matches patterns in which % stands for any run of characters.
    /// </summary>
    public const string LIKE = "LIKE";
    public const string EQUAL = "=";
    /// <summary>
    /// Uses "!=" rather than the standard "&lt;&gt;" spelling of not-equal.
    /// </summary>
    public const string NOT_EQUAL = "!=";
    public const string GREATER_THAN = ">";
    public const string LESS_THAN = "<";
    public const string GREATER_THAN_OR_EQUAL = ">=";
    public const string LESS_THAN_OR_EQUAL = "<=";
}
