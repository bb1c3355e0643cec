using System;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    /// <summary>
    /// Methods for effective permissions data provider.
    /// </summary>
	public interface IEffectivePermissionsReader : IDisposable
    {
        /// <summary>
        /// Gets the number of fields in current record.
        /// </summary>
        int FieldCount { get; }

        /// <summary>
        /// Cookie last read effective permissions.
        /// </summary>
        EffectivePermissionsCookie LastReadEffectivePermissionsCookie { get; set; }

        /// <summary>
        /// Access a particular field in the current record by its column number.
        /// </summary>
        /// <param name="column"> Zero-based column number.</param>
        /// <returns>
        /// Value in appropriate column of current record.
        /// </returns>
        string GetCurrentString(int column);

        /// <summary>
        /// Current headers.
        /// </summary>
        /// <returns>
        /// System.Array of System.String that represents headers name.
        /// </returns>
		string[] ReadHeader();

        /// <summary>
        /// Advances effective permissions reader to the next record.
        /// </summary>
        /// <returns>
        /// true:  if there are more rows; otherwise, false.
        /// </returns>
        bool MoveNext();

        /// <summary>
        /// Gets the enumerated value of type, based on values string.
        /// </summary>
        /// <returns>
        /// System.Array, Value Type(SiT).
        /// </returns>
        DataType[] GetValuesType();

        /// <summary>
        /// Is end of stream.
        /// </summary>
        bool IsEndOfStream { get; }

        /// <summary>
        /// Current row of data.
        /// </summary>
        /// <returns>
        /// System.Array of System.String.
        /// </returns>
		string[] ReadRow();
    }
}
