/*
 * Signature that turns one mag reading into a string value for export.
 */
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Export.Base;

public delegate string GetValueDelegate(MagReadingVO magReading);
