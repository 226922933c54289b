/*
 * Exposes one settable flag telling whether printing is under way.
 */
namespace ELREVEX.Model;

public interface IPrintStatus
{
    bool IsPrinting { get; set; }
}
