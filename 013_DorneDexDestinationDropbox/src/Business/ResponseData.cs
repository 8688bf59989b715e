/*
 * Base for response bodies, holding error text and an HTTP status; ProcessResponse copies the
 * response's status code onto its deserialized body and returns it, or null when there is none.
 */
namespace DorneDex.Destination.Dropbox.Business {
    using System.Net;
    using RestSharp;

    public class ResponseData {
        public string Error { get; set; }
        public string ErrorDescription { get; set; }
        public HttpStatusCode StatusCode { get; set; }

        public static T ProcessResponse<T>(IRestResponse<T> response) where T : ResponseData {
            T result = response.Data;
            if (result != null) {
                result.StatusCode = response.StatusCode;
            }
            return result;
        }
    }
}
