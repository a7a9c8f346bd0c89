/*
 * Table-level repository contract driven by DBQueryBase queries. It also covers creating and
 * dropping tables, and unlike the EF contracts it puts no constraint on T.
 */
using System.Collections.Generic;
using Garlelio.Shared.Repositories.Queries.Base;

namespace Garlelio.Shared.Repositories.Base;

public interface IOldRepository<T>
{
    #region Fields

    /// <summary>
    /// Maps each column name to its type text. Dictionary keys are unique, so each column appears
    /// once.
    /// </summary>
    Dictionary<string, string> ColumnNamesAndTypesDictionary { get; }
    string TableName { get; }

    #endregion

    #region Methods

    void CreateTable();
    bool Delete(T data);
    /// <summary>
    /// This overload reports success as a bool, while the Insert and Update query overloads return
    /// nothing.
    /// </summary>
    bool Delete(DBQueryBase query);
    void DeleteAll();
    void DropTable();
    List<T> Get(DBQueryBase query);
    List<T> GetAll();
    void Insert(T data);
    void Insert(DBQueryBase query);
    bool IsTableEmpty();
    int RowsCount();
    void Update(DBQueryBase query);
    void Update(T data);

    #endregion
}
