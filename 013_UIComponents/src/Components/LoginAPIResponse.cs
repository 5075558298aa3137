/*
 * Carries a login API result: a success flag, a message, a numeric InfoCode and the fields that
 * control how the message is displayed. The constants name the InfoCode values, from -1 for error
 * and 1 for success up to codes above 100 for user, password, token, request and API key failures.
 */
using System;

namespace UIComponents.Components
{
    class LoginAPIResponse
    {
        public const int ErrorCode = -1;
        public const int SuccessCode = 1;
        public const int AmbiguousDataCode = 5;
        public const int UserNotExistCode = 101;
        public const int IncorrectLoginPasswordCode = 102;
        public const int InActiveUserCode = 103;
        public const int ExpiredAuthenticationTokenCode = 105;
        public const int UnauthorisedRequestCode = 107;
        public const int InvalidAPIKeyCode = 108;

        public Boolean IsSuccess { get; set; }
        public String Message { get; set; }
        public int InfoCode { get; set; }

        public int MsgType { get; set; }
        public int MsgStayInterval { get; set; }
        public Boolean IsExceptionMsg { get; set; }
        public string JSCallBackFn { get; set; }
        public string JSCallBackFnArgs { get; set; }
    }
}
