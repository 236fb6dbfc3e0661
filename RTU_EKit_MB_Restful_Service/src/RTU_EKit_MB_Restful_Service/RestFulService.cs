/*
 * Declares the REST contract that RestFulDeviceInfoQueryServices implements, plus two plain
 * structs that describe a station and its Modbus modules. Three operations are HTTP GETs under
 * DeviceInfoQuery that return JSON. SetInfo is a POST whose JSON body is deserialized directly
 * into RestFulSInfo, because the body style is bare.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

public struct STRUC_Module_Info
{
    public string Modbus_Name;
    public byte Slave_ID;
    public byte DI_Num;
    public byte DO_Num;
    public byte AI_Num;
    public byte AO_Num;
    public byte Counter_Num;
};

public struct STRUC_Station_Info
{
    public UInt32 StationID;
    public UInt32 Modbus_Num;
    public bool online_flag;
    public STRUC_Module_Info[] mod;
};

namespace RTU_EKit_MB_Restful_Service
{
    [ServiceContract( Name = "DeviceInfoQueryServices")]
    public interface RestFulDeviceInfoQuery
    {
        [OperationContract]
        [WebGet(UriTemplate = "DeviceInfoQuery/DeviceNum", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RestFulGDevNum GetNum();

        [OperationContract]
        [WebGet(UriTemplate = "DeviceInfoQuery/RestfulKey", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RestFulGKey GetKey();

        /// <summary>
        /// "DeviceNum" and "RestfulKey" are literal segments declared before this template, so
        /// those exact paths reach their own methods, also where the first matching template in
        /// declaration order wins (Mono).
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "DeviceInfoQuery/{id}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RestFulGInfo GetInfo(string id);

        /// <summary>
        /// Rejected or failed writes still return normally, as a RestFulSInfoR whose Status is
        /// "failed"; success gives "ok".
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DeviceInfoQuery/SetInfo", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RestFulSInfoR SetInfo(RestFulSInfo info);
    }
}
