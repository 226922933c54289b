/*
 * Validation contract that exposes a settable error flag.
 */
namespace ELREVEX.Views.Validation;

public interface IValidationControl
{
    bool HasErrors { get; set; }
}
