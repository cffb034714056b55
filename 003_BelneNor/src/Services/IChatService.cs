/*
 * Asynchronously turns a VoiceInput prompt into a list of OpenAILabel results.
 */
using BelneNor.Models;

namespace BelneNor.Services;

public interface IChatService
{
    Task<List<OpenAILabel>> GetLabelIntent(VoiceInput prompt);
}
