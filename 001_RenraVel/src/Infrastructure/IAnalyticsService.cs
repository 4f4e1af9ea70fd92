using System.Collections.Generic;

namespace RenraVel.Infrastructure
{

    public interface IAnalyticsService
    {
        /// <summary>
        /// Parameter values may be null; the dictionary itself is optional.
        /// </summary>
        void Track(string eventName, IReadOnlyDictionary<string, object?>? parameters = null);

        // 편의 메서드(이벤트 이름/키 일관성 유지)
        void TrackSignUpStart(string method);
        void TrackSignUpComplete(string method);
        void TrackLogin(string method);
        void TrackInvitationOpen();                    // Invitation 화면 열림
        void TrackGoPricing();                         // 가격/결제 유도
    }

}
