using Newtonsoft.Json;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class CacheData
    {

    }
}
