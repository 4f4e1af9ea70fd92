/*
 * Declares an internal class whose only member is an empty parameterless constructor, so creating
 * it needs no dependencies and sets up no state.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Models;
using RenraVel.Services.Api;
using RenraVel.Services.Remote;
using RenraVel.Services.Sync;
using Microsoft.Extensions.Logging;
using Constants = RenraVel.Helpers.Constants;

namespace RenraVel.Services.LocalServices
{
    internal class LessonItemLexemeService
    {
        public LessonItemLexemeService() {
        }
    }
}
