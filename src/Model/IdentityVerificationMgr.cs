/*
 * Stores IdentityVerification rows keyed by username and verification device, so a user holds one
 * verification id per device. Key lookups take an object array {username, device}, and the device
 * is read back from a short column and cast to VerificationDevice.
 */
using SharedClasses;
using StoreManager;

namespace IdServer.Model
{
  public class IdentityVerificationMgr : IdMasterManager<IdentityVerification>
  {
    public IdentityVerificationMgr() { dataObj = "IdentityVerification"; }
    protected override void setPrimaryKeys(object _keys)
    {
      addPrimaryKey("username", ((object[])_keys)[0]);
      addPrimaryKey("verificationDevice", ((object[])_keys)[1]);
    }

    protected override void setPrimaryKeys(IdentityVerification _object)
    {
      addPrimaryKey("username", _object.username);
      addPrimaryKey("verificationDevice", _object.verificationDevice);
    }

    protected override void read(IdentityVerification _object)
    {
      _object.username = dbAdapter.String("username");
      // A stored 2 reads back as SMS, and a null in the column throws on .Value.
      _object.verificationDevice = (VerificationDevice)dbAdapter.Short("verificationDevice").Value;
      _object.verificationId = dbAdapter.String("verificationId");
    }

    protected override void setParams(IdentityVerification _object)
    {
      setPrimaryKeys(_object);
      addParameter("verificationId", _object.verificationId);
    }
  }
}
