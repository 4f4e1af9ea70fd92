/*
 * Lets the signed-in user import an official lesson. It adds a link between the user's id and the
 * lesson uid through the link repository.
 */
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Services;
using Zalrator.Domain.Entities;
using RenraVel.Helpers;
using Zalrator.Domain.Interfaces;
using RenraVel.Models;

namespace RenraVel.ViewModels;

public partial class OfficialLessonListViewModel
{
    private readonly IUserLessonLinkRepository _links;
   

    public OfficialLessonListViewModel(IOfficialLessonReadService read, IUserLessonLinkRepository links)
     {
        _links = links;
        
    }

    [RelayCommand]
    public async Task ImportLessonAsync(string lessonUid)
        => await _links.AddAsync(UserSession.Instance.UserId!, lessonUid);

}
