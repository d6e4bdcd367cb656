/*
 * Byte-backed codes for background task kinds: raw archive, delivery.
 */
namespace Backend.Models
{
    public enum BackgroundServiceTaskType : byte
    {
        //最原始的資料轉存
        raw_data_archive = 0,
        //傳送資料至院方系統
        data_delivery = 1
    }
}
