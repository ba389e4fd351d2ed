/*
 * Sets up the login module and then the role module through one static Init call.
 */
using module.login;
using module.role;
using UnityEngine;

public class ModuleInitor
{
    public static void Init()
    {
        LoginModuleController.Initial();
        RoleModuleController.Initial();
    }
}
