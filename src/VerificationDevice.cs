/*
 * Device kinds for identity verification, which IdentityVerificationMgr stores as short values.
 */
namespace IdServer
{
  public enum VerificationDevice { Email=1, SMS=2 };
}
