/*
 * Where a setup survey comes from: a new one, the current one, or a loaded one.
 */
namespace ELREVEX.Views.Setup;

public enum SurveySource
{
    New,
    Current,
    Load,
}
