// Stand-in for the request/reply classes of the EvdaRen ElsaRenSDK (not in the tree, not served):
// only the members this tree sets or reads; the reply types all carry the common Status.
using System.Collections.Generic;
using Newtonsoft.Json;
using EvdaRen.ElsaRenSDK.Util;

namespace EvdaRen.ElsaRenSDK.Model
{
    public class PublicReply
    {
        public ReplyCodeType Code { get; set; }
        public string Msg { get; set; }
    }

    public class PluInfo
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class PluStatusInfo
    {
        public PluInfo Plu { get; set; }
        public bool IsLock { get; set; }
        public bool IsSale { get; set; }
    }

    public class PluSyncRequest
    {
        public bool IsDemo { get; set; }
        public List<PluStatusInfo> PluList { get; set; }
        public int mode { get; set; }
    }

    public class AiMatchingRequest
    {
        public int MaxNum { get; set; }
        public MatchingType MatchType { get; set; }
        public int Weight { get; set; }
        public WeightStatusType Stable { get; set; }
    }

    public class AiMatchingReply
    {
        public PublicReply Status { get; set; }
        public AiMatchingRequest AiMatchingRequest { get; set; }
        public string IdentifyID { get; set; }
        public int MatchIndex { get; set; }
        public List<PluInfo> PluList { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, ConverterJSON.Settings);
        }
    }

    public class AiMarkRequest
    {
        public string IdentifyID { get; set; }
        public PluInfo Plu { get; set; }
    }

    public class ShopBaseInfo
    {
        public string Name { get; set; }
        public string Contact { get; set; }
        public string Phone { get; set; }
    }

    public class ActivateInfo
    {
        public string CdKey { get; set; }
        public ShopBaseInfo ShopInfo { get; set; }
    }

    public class ActivateRequest
    {
        public ActivateInfo ActivateInfo { get; set; }
    }

    public class GetDeviceInfoReply { public PublicReply Status { get; set; } }
    public class GetPerformanceModeReply { public PublicReply Status { get; set; } }
    public class StudyModeMatchingReply { public PublicReply Status { get; set; } }
    public class GetVersionReply { public PublicReply Status { get; set; } }
    public class GetCameraStreamReply { public PublicReply Status { get; set; } }
    public class GetStudyDataReply { public PublicReply Status { get; set; } }
    public class GetCameraListReply { public PublicReply Status { get; set; } }
    public class PluMatchReply { public PublicReply Status { get; set; } }
    public class GetCameraAreaReply { public PublicReply Status { get; set; } }

    public class SetPerformanceModeRequest { }
    public class OpenCameraRequest { }
    public class RemovePluStudyDataRequest { }
    public class SetStudyDataRequest { }
    public class StudyModeMarkRequest { }
    public class SwitchOutputOptRequest { }
    public class CorrectStudyDataRequest { }
    public class DeletePluDataRequest { }
    public class EditShopInfoRequest { }
    public class PluMatchRequest { }
    public class UpdatePluStatusRequest { }
    public class SetCameraAreaRequest { }
}
