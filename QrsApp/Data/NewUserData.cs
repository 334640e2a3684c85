/*
 * Keeps the request and response objects for each of four new-user steps in public fields, all
 * null until assigned.
 */
using Obvino.MobileApi.Models.NewUser;

namespace QrsApp.Data
{
  public class NewUserData
  {
    public Step1Request Step1Request;
    public Step1Response Step1Response;
    public Step2Request Step2Request;
    public Step2Response Step2Response;
    public Step3Request Step3Request;
    public Step3Response Step3Response;
    public Step4Request Step4Request;
    public Step4Response Step4Response;
  }
}
