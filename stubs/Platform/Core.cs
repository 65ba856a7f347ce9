// Stand-in for the host ERP platform: core constants, schedules, form metadata and permission objects. Not the real platform code.
namespace Kingdee.BOS.Core
{
    public static class FormConst
    {
        /// <summary>User id of the built-in administrator.</summary>
        public const long AdministratorID = 16394;
    }

    /// <summary>The schedule a scheduled service is run for.</summary>
    public class Schedule
    {
    }
}

namespace Kingdee.BOS.Core.Metadata
{
    using Kingdee.BOS.Core.Metadata.FormElement;

    public class AbstractMetadata
    {
    }

    public class FormMetadata : AbstractMetadata
    {
        public BusinessInfo BusinessInfo { get; set; }
    }

    public class BusinessInfo
    {
        private readonly Form _form;

        public BusinessInfo(Form form)
        {
            _form = form;
        }

        public Form GetForm()
        {
            return _form;
        }
    }
}

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class Form
    {
        public string Id { get; set; }

        /// <summary>1 when the form's functions are under permission control.</summary>
        public int SupportPermissionControl { get; set; }
    }
}

namespace Kingdee.BOS.Core.Permission
{
    /// <summary>The business object (form) a permission is checked on.</summary>
    public class BusinessObject
    {
        public string Id { get; set; }

        public int PermissionControl { get; set; }
    }

    public class PermissionAuthResult
    {
        public bool Passed { get; set; }
    }
}
