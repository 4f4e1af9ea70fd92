/*
 * Queues pending sync operations, each labelled by ActionType, EntityName and EntityKey, with an
 * optional JSON payload plus RetryCount and LastTriedAt. GetPayload and SetPayload convert the
 * payload with System.Text.Json default options, so property names are matched case-sensitively.
 * SyncQueue<TDto> exposes the same payload as a typed, unmapped Payload property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;

namespace Zalrator.Domain.Entities
{
    [Table("sync_queue")]
    public class SyncQueue
    {
        [Key]
        public int QueueUid { get; set; }

        [Required]
        [MaxLength(100)]
        public string ActionType { get; set; } = string.Empty;   // 例如 "SaveLesson", "SaveWord"

        [Required]
        [MaxLength(100)]
        public string EntityName { get; set; } = string.Empty;   // 例如 "Lesson", "Word"

        [Required]
        [MaxLength(100)]
        public string EntityKey { get; set; } = string.Empty;    // 例如 PK 或 uid

        public string? PayloadJson { get; set; }

        // 透過此方法取得解碼後的強型別 DTO，方便讀取者
        public TDto? GetPayload<TDto>()
        {
            // A null or empty PayloadJson returns default(TDto): null for a reference type, zero
            // or empty for a value type.
            if (string.IsNullOrEmpty(PayloadJson)) return default;
            return JsonSerializer.Deserialize<TDto>(PayloadJson);
        }

        // 透過此方法將強型別 DTO 序列化為 JSON 儲存
        public void SetPayload<TDto>(TDto dto)
        {
            // Passing null stores the JSON text "null", not a null column, and GetPayload turns
            // that back into default.
            PayloadJson = JsonSerializer.Serialize(dto);
        }

        public int RetryCount { get; set; } = 0;

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? LastTriedAt { get; set; }

        public override string ToString()
        {
            return $"{ActionType}:{EntityName}:{EntityKey}";
        }
    }

    /// <summary>
    /// 將解碼好的強型別資料包裹在此型別中，主要用於傳遞給 syncmanager 的指派處理區塊(供方法簽名強型別限制)
    /// </summary>
    public class SyncQueue<TDto> : SyncQueue
    {
        // 這裡不覆寫實體欄位，而是定義為未映射的虛擬屬性
        // 這樣查詢時的 .Include() 或 .Select() 就不會去資料庫找 "Payload" 這個欄位
        [NotMapped]
        public TDto Payload
        {
            // The ! only silences the warning, because the getter still returns null when
            // PayloadJson is empty. Each read deserializes again, so changes to the returned
            // object are kept only if Payload is assigned again.
            get => this.GetPayload<TDto>()!;
            set => this.SetPayload<TDto>(value);
        }
    }
}
