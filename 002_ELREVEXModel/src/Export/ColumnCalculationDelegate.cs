/*
 * Signature that computes an untyped column value from an untyped data object.
 */
namespace ELREVEX.Model.Export;

public delegate object ColumnCalculationDelegate(object dataObject);
