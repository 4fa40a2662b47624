/*
 * Carries the result of an operation: a success flag that defaults to false, plus a system message
 * and a returned value as strings.
 */
using System;
namespace MelviTec.BusinessModel
{
    public class ReturnMessage
    {
        public String SystemMessage { get; set; }
        public String ReturnValue { get; set; }
        public Boolean IsSuccessful { get; set; }

        public ReturnMessage(Boolean isSuccessful = false)
        {
            IsSuccessful = isSuccessful;
        }

    }
}
