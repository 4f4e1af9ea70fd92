/*
 * Defines the chunked lesson result records and two JSON Schemas that describe the expected model
 * output. The schemas are anonymous objects, so their member names become the JSON keys exactly as
 * written. Both set additionalProperties to false and list no voice fields, so output that
 * conforms to them cannot supply TargetVoice or NativeVoice.
 */
using System.Text.Json;

namespace Zalrator.Contracts.Shared;
public record ChunkingResultV2(
    LessonType LessonType,
    string LangTarget,
    string LangNative,
    List<ChunkedUtteranceV2> Items
);

/// <summary>
/// The three trailing parameters default to "", so positional construction may stop after
/// NativeChunks; any arguments passed positionally must follow this exact order.
/// </summary>
public record ChunkedUtteranceV2(
    int     Number,          // 句號（LLM：number）
    string  Target,          // 目標語（LLM：target）
    string  TargetChunks,    // 目標語區塊（LLM：targetChunks）
    string  Native,          // 母語（LLM：native）
    string  NativeChunks,    // 母語區塊（LLM：nativeChunks）
    string  Speaker = "",    // 講者（LLM：speaker；可為空字串）
    string  TargetVoice = "",// 目標語速度（LLM：targetVoice；可為空字串）
    string  NativeVoice = "" // 母語語速（LLM：nativeVoice；可為空字串）
);

public static class ChunkingSchemaV2
{
    /// <summary>
    /// Built once and shared as a static readonly field. It describes only the items array, not the
    /// lesson type or languages, and marks all six item fields as required.
    /// </summary>
    public static readonly object Schema = new
    {
        type = "object",
        additionalProperties = false,
        properties = new
        {
            items = new
            {
                type = "array",
                items = new
                {
                    type = "object",
                    additionalProperties = false,
                    properties = new
                    {
                        number       = new { type = "integer" },
                        speaker      = new { type = "string" },
                        target       = new { type = "string" },
                        targetChunks = new { type = "string" },
                        native       = new { type = "string" },
                        nativeChunks = new { type = "string" },
                    },
                    required = new[] { "number", "speaker", "target", "targetChunks", "native", "nativeChunks" }
                }
            }
        },
        required = new[] { "items" }
    } as object;
}

public static class ChunkingSchemaV2x
{
    /// <summary>
    /// Unlike ChunkingSchemaV2, this expression-bodied property builds a new anonymous object on
    /// every read. It also requires lessonType, langTarget and langNative at the top level.
    /// </summary>
    public static object Schema => new
    {
        type = "object",
        additionalProperties = false,
        required = new[] { "lessonType", "langTarget", "langNative", "items" },
        properties = new
        {
            lessonType = new
            {
                type = "string",
                @enum = new[] { "Passage" , "Dialogue" , "Article" }
            },
            langTarget = new { type = "string" },
            langNative = new { type = "string" },
            items = new
            {
                type = "array",
                minItems = 1,
                items = new
                {
                    type = "object",
                    additionalProperties = false,
                    required = new[] { "number", "speaker", "target", "targetChunks", "native", "nativeChunks" },
                    properties = new
                    {
                        number = new { type = "integer", minimum = 1 },
                        speaker = new { type = "string" },   // 可為 ""
                        target = new { type = "string" },
                        targetChunks = new { type = "string" },
                        native = new { type = "string" },
                        nativeChunks = new { type = "string" },
                    }
                }
            }
        }
    };
}
