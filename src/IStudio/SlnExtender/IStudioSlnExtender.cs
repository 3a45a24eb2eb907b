/*
 * Keeps three solution-level values, a prefix code, a prefix name and a description, as named
 * variables in the solution's Globals collection. The getters return an empty string when the
 * solution is closed or the variable does not exist. The setters write the value and mark it as
 * persisted, so Visual Studio saves it with the solution file.
 */
using EnvDTE80;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio.SlnExtender
{
    public class IStudioSlnExtender
    {
        /// <summary>
        /// 项目前缀编码的Key
        /// </summary>
        public const string ProjPrefixCodeKey = "ProjPrefixCode";
        /// <summary>
        /// 项目前缀名称的Key
        /// </summary>
        public const string ProjPrefixNameKey = "ProjPrefixName";
        /// <summary>
        /// 项目前缀说明的Key
        /// </summary>
        public const string ProjPrefixDescriptionKey = "ProjPrefixDescription";

        /// <summary>
        /// 获取项目前缀编码
        /// </summary>
        public static string GetProjPrefixCode(EnvDTE.Solution solution)
        {
            // Checks that the solution is open before Globals is read.
            if (!solution.IsOpen) return string.Empty;
            // Because of the as cast, a stored value that is not a string comes back as null, not
            // an empty string.
            if (solution.Globals.get_VariableExists(ProjPrefixCodeKey))
                return solution.Globals[ProjPrefixCodeKey] as string;
            return string.Empty;
        }

        /// <summary>
        /// 获取项目前缀名称
        /// </summary>
        public static string GetProjPrefixName(EnvDTE.Solution solution)
        {
            if (!solution.IsOpen) return string.Empty;
            if (solution.Globals.get_VariableExists(ProjPrefixNameKey))
                return solution.Globals[ProjPrefixNameKey] as string;
            return string.Empty;
        }


        /// <summary>
        /// 获取项目说明
        /// </summary>
        public static string GetSlnDescription(EnvDTE.Solution solution)
        {
            if (!solution.IsOpen) return string.Empty;
            if (solution.Globals.get_VariableExists(IStudioSlnExtender.ProjPrefixDescriptionKey))
                return solution.Globals[IStudioSlnExtender.ProjPrefixDescriptionKey] as string;
            return string.Empty;
        }

        /// <summary>
        /// 扩展项目属性设置－项目的描述
        /// </summary>
        /// <param name="solution">当前解决方案</param>
        /// <param name="description">描述</param>
        public static void SetSlnDescription(EnvDTE.Solution solution, string description)
        {
            // A null or empty description clears the variable and turns persistence off, so
            // nothing is kept for it in the solution file.
            if (!string.IsNullOrEmpty(description))
            {
                solution.Globals[ProjPrefixDescriptionKey] = description;
                // Without this call the value would last only for the current session.
                solution.Globals.set_VariablePersists(ProjPrefixDescriptionKey, true);
            }
            else
            {
                solution.Globals[ProjPrefixDescriptionKey] = null;
                solution.Globals.set_VariablePersists(ProjPrefixDescriptionKey, false);
            }
        }

        /// <summary>
        /// 扩展项目的属性设置－项目前缀
        /// </summary>
        public static void SetProjPrefix(EnvDTE.Solution solution,string code, string name)
        {
            // Code and name are written and persisted as given, even when null or empty, and the
            // solution is not checked for being open.
            solution.Globals[ProjPrefixCodeKey] = code;
            solution.Globals.set_VariablePersists(ProjPrefixCodeKey, true);
            solution.Globals[ProjPrefixNameKey] = name;
            solution.Globals.set_VariablePersists(ProjPrefixNameKey, true);
        }
    }
}
