/*
 * Defines the data objects the REST service reads and writes: an ID and name pair, an object
 * addressed by two IDs, a type and an offset with a value, and replies that hold readings, device
 * lists, a key or a status, all as settable properties with no logic.
 */
using System;
using System.Runtime.Serialization;

namespace RTU_EKit_MB_Restful_Service
{
    /// <summary>
    /// Serializable marks the type for runtime serializers, which then include the backing fields
    /// of both auto-properties.
    /// </summary>
    [Serializable]
    public class RestFulInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
    public class RestFulSInfo
    {
        public int SID { get; set; }
        public int MID { get; set; }
        public string Type { get; set; }
        public int Offset { get; set; }
        public string Value { get; set; }
        public string WebKey { get; set; }
    }
    /// <summary>
    /// Because the class carries DataContract, only DataMember properties are serialized, in
    /// ascending Order, so a reply lists Status first and DateTime last.
    /// </summary>
    [DataContract]
    public class RestFulGInfo
    {
        [DataMember(Order = 0)]
        public string Status { get; set; }
        /// <summary>
        /// Each I/O group is a single string rather than a numeric array, so the code that fills it
        /// decides its format.
        /// </summary>
        [DataMember(Order = 1)]
        public string DI { get; set; }
        [DataMember(Order = 2)]
        public string DO { get; set; }
        [DataMember(Order = 3)]
        public string AI { get; set; }
        [DataMember(Order = 4)]
        public string AO { get; set; }
        [DataMember(Order = 5)]
        public string Counter { get; set; }
        [DataMember(Order = 6)]
        public string GPS { get; set; }
        [DataMember(Order = 7)]
        public string ModbusName { get; set; }
        [DataMember(Order = 8)]
        public string DateTime { get; set; }
    }
    public class RestFulGDevNum
    {
        [DataMember(Order = 0)]
        public string DeviceNum { get; set; }
        [DataMember(Order = 1)]
        public int[] StationID { get; set; }
        [DataMember(Order = 2)]
        public int[] ModbusNum { get; set; }
        [DataMember(Order = 3)]
        public string[] ModuleName { get; set; }
        [DataMember(Order = 4)]
        public int[] ModuleNameLength { get; set; }
        [DataMember(Order = 5)]
        public string[] SlaveID { get; set; }
        [DataMember(Order = 6)]
        public string[] Status { get; set; }
        [DataMember(Order = 7)]
        public string[] ModbusName { get; set; }
    }
    public class RestFulGKey
    {
        [DataMember(Order = 0)]
        public string RestfulKey { get; set; }
    }
    public class RestFulSInfoR
    {
        [DataMember]
        public string Status { get; set; }
    }
}
