/*
 * Static holder of three string constants, each set to text identical to its own field name.
 */
using System.Windows.Forms;
using System.ComponentModel;

using Microsoft.VisualStudio;

namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    static class AdvanceCommands
    {
        public const string ValidateSuck = "ValidateSuck";
        public const string GenerateCodeSuck = "GenerateCodeSuck";
        public const string BuildSuck = "BuildSuck";
    }
}
