/*
 * Defines command ids as uint constants written in hex and laid out in blocks by leading digit
 * (0x1xx, 0x2xx, 0x3xx and 0x4xx), plus two ids near 0x999. Every value in the list is distinct.
 * Names inside a block are not always in numeric order, and the hex digits often follow the
 * decimal pattern of the neighbouring ids, which leaves unused gaps.
 */
namespace VALRELIO.Studio.VSExtension.Designer
{
    /// <summary>
    /// The class is static with no access modifier, so it is internal to this assembly; as const
    /// fields, the values are compiled into each caller, so changing one means rebuilding its
    /// callers.
    /// </summary>
    static class PkgCmdIDList
    {        
        /// <summary>
        /// Add ids span 0x101 to 0x125, and 0x108 is never assigned.
        /// </summary>
        public const uint cmdidAddEntity          = 0x101;
        public const uint cmdidAddService         = 0x102;
        public const uint cmdidAddQuery           = 0x103;
        public const uint cmdidAddTable           = 0x104;
        public const uint cmdidAddEnum            = 0x105;
        public const uint cmdidAddPage            = 0x106;
        public const uint cmdidAddNamedSql        = 0x107;
        public const uint cmdidAddResource        = 0x109;
        /// <summary>
        /// 0x110 comes after 0x109 in the list but equals 272 against 265, so 0x10A through 0x10F
        /// are skipped.
        /// </summary>
        public const uint cmdidAddPoco            = 0x110;
        public const uint cmdidAddPackage         = 0x111;
        /// <summary>
        /// This line is out of numeric order: 0x120 belongs between 0x119 and 0x121, not between
        /// 0x111 and 0x112.
        /// </summary>
        public const uint cmdidAddDiagram         = 0x120;
        public const uint cmdidAddBizDim          = 0x112;
        public const uint cmdidAddDataDict        = 0x113;
        public const uint cmdidAddVirtualNode     = 0x114;
        public const uint cmdidAddBizForm         = 0x115;
        public const uint cmdidAddBizFormTemplate = 0x116;
        public const uint cmdidAddBizFormDetailTemplate = 0x117;
        public const uint cmdidAddBIDimension     = 0x118;
        public const uint cmdidAddBITheme         = 0x119;
        public const uint cmdidCreateCube         = 0x121;
        public const uint cmdidCreateDW           = 0x122;
        public const uint cmdidETLIncrementCmd4Test = 0x123;
        public const uint cmdidETLTotalityCmd4Test = 0x124;
        public const uint cmdidAddBizDataType     = 0x125;
        
        /// <summary>
        /// This block starts at 0x130, and 0x13A to 0x143 and 0x148 are left unused.
        /// </summary>
        public const uint cmdidGenerateCode       = 0x130;
        public const uint cmdidValidateMetadata   = 0x131;
        public const uint cmdidImportTable        = 0x132;
        public const uint cmdidTableToEntity      = 0x133;
        public const uint cmdidEntityToTable      = 0x134;
        public const uint cmdidGenerateSQL        = 0x135;
        public const uint cmdidRefreshProjMetadatas = 0x136;
        public const uint cmdidSearchProjMetadatas  = 0x137;
        public const uint cmdidCopyNew            = 0x138;
        public const uint cmdidCopyFullName       = 0x139;
        public const uint cmdidRebuildIndex       = 0x144;
        public const uint cmdidRenamePackage      = 0x145;
        public const uint cmdidMaintainPackagesInfo = 0x146;
        public const uint cmdidLocateGenerateFile = 0x147;
        public const uint cmdidMoveMetadata       = 0x149;
        public const uint cmdidRunBizForm         = 0x150;
        public const uint cmdidUpdate             = 0x151;
        public const uint cmdidDeployFile         = 0x152;
        public const uint cmdidPublish            = 0x153;
        public const uint cmdidPublishDataDict    = 0x154;
        public const uint cmdidRegenerateCode     = 0x155;
        
        /// <summary>
        /// The block runs 0x201 to 0x214 without missing a decimal-looking step, yet 0x20A to 0x20F
        /// are unused between 0x209 and 0x210.
        /// </summary>
        public const uint cmdidLocateSolutionItem = 0x201;
        public const uint cmdidCloseAllDocuments  = 0x202;
        public const uint cmdidCollapseToProject  = 0x203;
        public const uint cmdidShowValidationError = 0x204;
        public const uint cmdidNewGSQPQuery       = 0x205;
        public const uint cmdidRefreshSlnMetadatas = 0x206;
        public const uint cmdidAddUnitHeader      = 0x207;
        public const uint cmdidSearchSolutionItem  = 0x208;
        public const uint cmdidMetadataLocateByNameCmd  = 0x209;
        public const uint cmdidNamedSqlTestByGsqlCmd  = 0x210;
        public const uint cmdidNewEntityByCmd      = 0x211;
        public const uint cmdidTDebug             = 0x212;
        public const uint cmdidLocateJavaScriptFromUIController     = 0x213;
        public const uint cmdidLocateUIControllerFromJs             = 0x214;
        
        /// <summary>
        /// 0x301 to 0x307 share the 0x3xx range with the cmdidGnrScriptExt ids below, which use
        /// 0x300 and steps of 0x10, so the two sets do not overlap.
        /// </summary>
        public const uint cmdidShowModuleSolution = 0x301;
        public const uint cmdidCreateSolution     = 0x302;
        public const uint cmdidImportModule       = 0x303;
        public const uint cmdidGenerateCodeAndBuild = 0x304;
        public const uint cmdidOpenMetadataProject = 0x305;
        public const uint cmdidDeployToImplementFolder = 0x306;
        public const uint cmdidMaintainOption = 0x307;
        
        /// <summary>
        /// cmdidNodeExtensionCmd1 at 0x401 continues directly from this value.
        /// </summary>
        public const uint cmdidCreateMetadataProject       = 0x400;


        /// <summary>
        /// 0x999 is 2457, the largest id here, while 0x0997 below is 2455; the leading zero changes
        /// nothing.
        /// </summary>
        public const uint cmdidTest = 0x999;
        
        public const uint cmdidRefreshWindowsList = 0x0997;
        /// <summary>
        /// The ids are spaced 0x10 apart: Ext1 is 0x300 (768) and Ext5 is 0x340 (832).
        /// </summary>
        public const uint cmdidGnrScriptExt1 = 0x300;
        public const uint cmdidGnrScriptExt2 = 0x310;
        public const uint cmdidGnrScriptExt3 = 0x320;
        public const uint cmdidGnrScriptExt4 = 0x330;
        public const uint cmdidGnrScriptExt5 = 0x340;
        /// <summary>
        /// Hex digits mirror the decimal suffix, so Cmd9 is 0x409 (1033) and Cmd10 is 0x410 (1040),
        /// leaving 0x40A to 0x40F unused.
        /// </summary>
        public const uint cmdidNodeExtensionCmd1 = 0x401;
        public const uint cmdidNodeExtensionCmd2 = 0x402;
        public const uint cmdidNodeExtensionCmd3 = 0x403;
        public const uint cmdidNodeExtensionCmd4 = 0x404;
        public const uint cmdidNodeExtensionCmd5 = 0x405;
        public const uint cmdidNodeExtensionCmd6 = 0x406;
        public const uint cmdidNodeExtensionCmd7 = 0x407;
        public const uint cmdidNodeExtensionCmd8 = 0x408;
        public const uint cmdidNodeExtensionCmd9 = 0x409;
        public const uint cmdidNodeExtensionCmd10 = 0x410;
        public const uint cmdidNodeExtensionCmd11 = 0x411;
        public const uint cmdidNodeExtensionCmd12 = 0x412;
        public const uint cmdidNodeExtensionCmd13 = 0x413;
        public const uint cmdidNodeExtensionCmd14 = 0x414;
        public const uint cmdidNodeExtensionCmd15 = 0x415;
        public const uint cmdidNodeExtensionCmd16 = 0x416;
        public const uint cmdidNodeExtensionCmd17 = 0x417;
        public const uint cmdidNodeExtensionCmd18 = 0x418;
        public const uint cmdidNodeExtensionCmd19 = 0x419;
        public const uint cmdidNodeExtensionCmd20 = 0x420;

    }
}
