using System.Collections.Generic;

namespace Resto.Front.Api.EgyptianEReceipt.Dto
{
    /// <summary>
    /// A request for EGS item codes: each item's code and name.
    /// </summary>
    public class CreateEgs
    {
        public List<CreateEgsItem> Items { get; set; }
    }

    public class CreateEgsItem
    {
        public string ItemCode { get; set; }
        public string CodeName { get; set; }
    }
}
