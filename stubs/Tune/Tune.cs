// Stand-in for the Tune (Mobile App Tracking) SDK: keeps what it is given in public static fields.
using System.Collections.Generic;

namespace TuneSDK
{
    public class Tune
    {
        public static readonly List<TuneEvent> Events = new List<TuneEvent>();
        public static string AdvertiserId, ConversionKey, UserId;
        public static int Sessions, Age, Gender;

        public static void Init(string advertiserId, string conversionKey) { AdvertiserId = advertiserId; ConversionKey = conversionKey; }
        /// <summary>
        /// This stub only counts sessions, while the Tune SDK reports each session to its service.
        /// </summary>
        public static void MeasureSession() => Sessions++;
        public static void MeasureEvent(TuneEvent tuneEvent) => Events.Add(tuneEvent);
        public static void SetAge(int age) => Age = age;
        public static void SetGender(int gender) => Gender = gender;
        public static void SetUserId(string userId) => UserId = userId;
    }

    public class TuneEvent
    {
        public string name, attribute1, attribute2, attribute3, attribute4, attribute5, currencyCode, receipt, receiptSignature;
        public double? revenue, quantity;
        public TuneEvent(string name) { this.name = name; }
    }
}
