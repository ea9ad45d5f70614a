/*
 * Wraps HTTP GET, PUT, POST and DELETE calls in one result shape, eResponse. Each call creates its
 * own HttpClient with a bearer token header and a 120-second timeout, then sends the request. The
 * result sets IsSuccess from the status code, Message to the status code name and Result to the
 * raw response body. The model is serialized to JSON, which serves as the body for PUT, POST and
 * DELETE and is also copied into jsonRequest. Any exception, such as no network, a timeout or an
 * invalid URL, becomes a failed response with fixed connectivity messages instead of being thrown.
 */
using Monitor_Mobile.Entities;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Monitor_Mobile.Services
{
    public class ApiService
    {
        /// <summary>
        /// When null, the Authorization header is sent with an empty credential after "Bearer".
        /// </summary>
        private string _token { get; set; }
        /// <summary>
        /// Seconds, applied to each request's HttpClient.Timeout; exceeding it throws and yields
        /// the connectivity error response.
        /// </summary>
        private int timeOut { get; set; } = 120;

        /// <summary>
        /// The model is not sent with the GET; it is only serialized into jsonRequest of the
        /// result.
        /// </summary>
        public async Task<eResponse> Get<T>(string urlBase, T model)
            {
                 try
            {
                using (HttpClient client = new HttpClient())
                {
                    // Agregar el token de autenticación al encabezado de la solicitud
                    client.DefaultRequestHeaders.Authorization =  new AuthenticationHeaderValue("Bearer", _token ?? "");
                    client.Timeout = TimeSpan.FromSeconds(timeOut);

                    // The client has no BaseAddress, so urlBase must be an absolute URL; otherwise
                    // the exception lands in the catch below.
                    HttpResponseMessage response = await client.GetAsync(urlBase);

                    // Any 2xx status counts as success; for example a 404 returns IsSuccess false,
                    // Message "NotFound" and the server's error body in Result.
                    if (response.IsSuccessStatusCode)
                    {
                        string responseValue = await response.Content.ReadAsStringAsync();

                        eResponse Value         = new eResponse();
                        Value.IsSuccess         = true;
                        Value.Message           = response.StatusCode.ToString();
                        Value.Result            = responseValue;
                        Value.jsonRequest       = JsonConvert.SerializeObject(model);

                        return Value;
                    }
                    else
                    {
                        // The body is read on failure too, so server error details reach the
                        // caller in Result.
                        string responseValue = await response.Content.ReadAsStringAsync();

                        eResponse Value         = new eResponse();
                        Value.IsSuccess         = false;
                        Value.Message           = response.StatusCode.ToString();
                        Value.Result            = responseValue;
                        Value.jsonRequest       = JsonConvert.SerializeObject(model);

                        return Value;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                    // Every exception maps to the same fixed Message and Result with no status
                    // code, so callers tell connectivity failures apart from HTTP errors by these
                    // texts.
                    return new eResponse()
                {
                    IsSuccess = false,
                    Message = "Error de conectividad",
                    Result = "No hay conexion con el Servidor",
                    jsonRequest = JsonConvert.SerializeObject(model),
                };
            }
        }
        /// <summary>
        /// Sends the model as a UTF-8 JSON body with PUT; the result fields are filled the same way
        /// as in Get.
        /// </summary>
        public async Task<eResponse> Put<T>(string urlBase, T model)
        {
            try
            {


                string Json = JsonConvert.SerializeObject(model);
                StringContent content = new StringContent(Json, Encoding.UTF8, "application/json");

                using (HttpClient client = new HttpClient())
                {
                    // Agregar el token de autenticación al encabezado de la solicitud
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token ?? "");
                    client.Timeout = TimeSpan.FromSeconds(timeOut);

                    HttpResponseMessage response = await client.PutAsync(urlBase, content);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseValue = await response.Content.ReadAsStringAsync();

                        eResponse Value         = new eResponse();
                        Value.IsSuccess         = true;
                        Value.Message           = response.StatusCode.ToString();
                        Value.Result            = responseValue;
                        Value.jsonRequest       = JsonConvert.SerializeObject(model);

                        return Value;
                    }
                    else
                    {
                        string responseValue = await response.Content.ReadAsStringAsync();

                        eResponse Value         = new eResponse();
                        Value.IsSuccess         = false;
                        Value.Message           = response.StatusCode.ToString();
                        Value.Result            = responseValue;
                        Value.jsonRequest       = JsonConvert.SerializeObject(model);

                        return Value;
                    }
                }
            }
            catch(Exception e)
            {
                // Unlike Get and Post, the exception message is not logged here.
                return new eResponse()
                {
                    IsSuccess = false,
                    Message = "Error de conectividad",
                    Result = "No hay conexion con el Servidor",
                    jsonRequest = JsonConvert.SerializeObject(model),
                };
            }
        }

        /// <summary>
        /// Same flow as Put but with POST; the caught exception message is logged with a prefix
        /// before the failure response is returned.
        /// </summary>
        public async Task<eResponse> Post<T>(string urlBase, T model)
        {
            try
            {
                string Json = JsonConvert.SerializeObject(model);
                StringContent content = new StringContent(Json, Encoding.UTF8, "application/json");

                using (HttpClient client = new HttpClient())
                {
                    // Agregar el token de autenticación al encabezado de la solicitud
                    client.DefaultRequestHeaders.Authorization =  new AuthenticationHeaderValue("Bearer", _token ?? "");
                    client.Timeout = TimeSpan.FromSeconds(timeOut);

                    HttpResponseMessage response = await client.PostAsync(urlBase, content);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseValue = await response.Content.ReadAsStringAsync();

                        eResponse Value         = new eResponse();
                        Value.IsSuccess         = true;
                        Value.Message           = response.StatusCode.ToString();
                        Value.Result            = responseValue;
                        Value.jsonRequest       = JsonConvert.SerializeObject(model);

                        return Value;
                    }
                    else
                    {
                        string responseValue = await response.Content.ReadAsStringAsync();

                        eResponse Value         = new eResponse();
                        Value.IsSuccess         = false;
                        Value.Message           = response.StatusCode.ToString();
                        Value.Result            = responseValue;
                        Value.jsonRequest       = JsonConvert.SerializeObject(model);

                        return Value;
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine("Mensaje:   " + e.Message);
                return new eResponse()
                {
                    IsSuccess = false,
                    Message = "Error de conectividad",
                    Result = "No hay conexion con el Servidor",
                    jsonRequest = JsonConvert.SerializeObject(model),
                };
            }
        }

        /// <summary>
        /// HttpClient.DeleteAsync cannot carry a body, so the request is built by hand to send the
        /// JSON model with DELETE.
        /// </summary>
        public async Task<eResponse> Delete<T>(string urlBase, T model)
        {
            try
            {
                string Json = JsonConvert.SerializeObject(model);
                StringContent content = new StringContent(Json, Encoding.UTF8, "application/json");

                using (HttpClient client = new HttpClient())
                {
                    // Agregar el token de autenticación al encabezado de la solicitud
                    client.DefaultRequestHeaders.Authorization =  new AuthenticationHeaderValue("Bearer", _token ?? "");
                    client.Timeout = TimeSpan.FromSeconds(timeOut);
                    // new Uri throws for a relative or malformed urlBase, which the catch turns
                    // into the connectivity response.
                    var request = new HttpRequestMessage
                    {
                        Method = HttpMethod.Delete,
                        RequestUri = new Uri(urlBase),
                        Content = content
                    };
                    HttpResponseMessage response = await client.SendAsync(request);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseValue = await response.Content.ReadAsStringAsync();

                        eResponse Value         = new eResponse();
                        Value.IsSuccess         = true;
                        Value.Message           = response.StatusCode.ToString();
                        Value.Result            = responseValue;
                        Value.jsonRequest       = JsonConvert.SerializeObject(model);

                        return Value;
                    }
                    else
                    {
                        string responseValue = await response.Content.ReadAsStringAsync();

                        eResponse Value         = new eResponse();
                        Value.IsSuccess         = false;
                        Value.Message           = response.StatusCode.ToString();
                        Value.Result            = responseValue;
                        Value.jsonRequest       = JsonConvert.SerializeObject(model);

                        return Value;
                    }
                }
            }
            catch(Exception e)
            {
                // No logging here; the failure response has the same fixed texts as the other
                // methods.
                return new eResponse()
                {
                     IsSuccess = false,
                    Message = "Error de conectividad",
                    Result = "No hay conexion con el Servidor",
                    jsonRequest = JsonConvert.SerializeObject(model),
                };
            }
        }

    

    }
}
