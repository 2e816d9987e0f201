/*
 * Exposes the base query and save for registrations through the public wrappers qry2 and set2,
 * both backed by RegistrationMgr. The overrides add no logic of their own.
 */
namespace IdServer.Ctrl
{
  public class RegistrationCtrl : IdServerBaseCtrl<Registration>
  {
    public RegistrationCtrl()
    {
      model = new RegistrationMgr();
    }

    public System.Collections.Generic.List<Registration> qry2()
    {
      return qry();
    }

    protected override System.Collections.Generic.List<Registration> qry()
    {
      return base.qry();
    }

    public string set2(Registration _object)
    {
      return set(_object);
    }

    protected override string set(Registration _object)
    {
      return base.set(_object);
    }
  }
}
