/*
 * Serves menu trees as serialized route lists for a front end, chosen by the apiKey of a GET
 * request. HandleHttpGET sends "GetMenyList" and "GetMenyListTest" to their methods and answers
 * any other key with a 501 failure. Both builders nest Dictionary<string, object> nodes with path,
 * name, component, meta and sometimes children keys. Each puts a fixed Root node first and passes
 * the list through JsonAllStringConvert.SerializeObject to APIUtility.AjaxSuccess. GetMenyList
 * then adds up to three levels read from sys_menu, while GetMenyListTest adds only hard-coded
 * nodes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.VueAPI
{
    /// <summary>
    /// Vue handler
    /// </summary>
    public class VueHandler : BaseHandler
    {
        /// <summary>
        /// GET Request
        /// </summary>
        /// <param name="apiKey"></param>
        /// <param name="context"></param>
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
            // A C# string switch compares case-sensitively, so a key that differs only in case
            // falls to the default branch.
            switch (apiKey)
            {
                case "GetMenyList":
                    GetMenyList(context);
                    break;
                case "GetMenyListTest":
                    GetMenyListTest(context);
                    break;
                default:
                    // Unknown keys are answered through AjaxFail with code "0" and HTTP status
                    // 501.
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }
        /// <summary>
        /// Builds the menu in two parts: a fixed Root node with three child pages, then one node
        /// for each enabled top-level sys_menu row. Each such node holds its matched second- and
        /// third-level rows under children. The three queries each run once, and the nesting is
        /// done in memory by comparing MenuCode with ParentCode.
        /// </summary>
        public void GetMenyList(HttpContext context)
        {
            var request = context.Request;
            // 在这边加入构造菜单的代码, 最后将菜单数组 result 响应给前端即可
            List<Dictionary<string, Object>> result = new List<Dictionary<string, Object>>(); //最后返回
            List<Dictionary<string, Object>> menuData1 = new List<Dictionary<string, Object>>();
            Dictionary<string, Object> dict1 = new Dictionary<string, Object>();
            Dictionary<string, Object> dict = new Dictionary<string, Object>();
            // Prefix joined onto every path built from the database; the fixed Root node does not
            // use it.
            string Url = "//menus.example:90";
            dict.Add("title", "首页2");
            dict.Add("icon", "home-2-line");
            dict.Add("breadcrumbHidden", true);
            dict1.Add("path", "/");
            dict1.Add("name", "Root");
            dict1.Add("component", "Layout");
            dict1.Add("meta", dict);
            Dictionary<string, Object> childrenDict1 = new Dictionary<string, Object>();
            childrenDict1.Add("path", "index");
            childrenDict1.Add("name", "Index");
            childrenDict1.Add("component", "@/views/index");
            // Each node needs a fresh meta dictionary. Reusing the previous one would make Add
            // throw on the duplicate title key, and it would also change the Root meta that is
            // already stored.
            dict = new Dictionary<string, Object>();
            dict.Add("title", "首页2");
            dict.Add("icon", "home-2-line");
            dict.Add("noClosable", true);
            childrenDict1.Add("meta", dict);
            menuData1.Add(childrenDict1);
            childrenDict1 = new Dictionary<string, Object>();
            childrenDict1.Add("path", "dashboard");
            childrenDict1.Add("name", "Dashboard");
            childrenDict1.Add("component", "@/views/index/dashboard");
            dict = new Dictionary<string, Object>();
            dict.Add("title", "看板");
            dict.Add("icon", "dashboard-line");
            childrenDict1.Add("meta", dict);
            menuData1.Add(childrenDict1);
            childrenDict1 = new Dictionary<string, Object>();
            childrenDict1.Add("path", "workbench");
            childrenDict1.Add("name", "Workbench");
            childrenDict1.Add("component", "@/views/index/workbench");
            dict = new Dictionary<string, Object>();
            dict.Add("title", "工作台");
            dict.Add("icon", "settings-6-line");
            dict.Add("dot", true);
            childrenDict1.Add("meta", dict);
            menuData1.Add(childrenDict1);
            // The three fixed pages become Root's children, and Root is the first entry of result,
            // ahead of any database menu.
            dict1.Add("children", menuData1);
            result.Add(dict1);

            sys_menuService service = new sys_menuService();

            // Top level: enabled rows with a null or empty parentcode. Only four columns are
            // selected, so Url, MenuName, MenuCode and ParentCode are the only row members used
            // below.
            List<dynamic> rootMenus = service.GetDynamicList(ParamQuery.Instance().Select("MenuCode,ParentCode,MenuName,Url")
                .AndWhere("", "parentcode is null or parentcode=''", Cp.SQL)
                .AndWhere("IsEnable", "1"));
            // Second level: enabled rows whose parentcode names a row from the top-level subquery.
            // A fetched row whose parent is not in rootMenus is never matched below and is not
            // emitted.
            List<dynamic> secondMenus = service.GetDynamicList(ParamQuery.Instance().Select("MenuCode,ParentCode,MenuName,Url")
                .AndWhere("", "parentcode in (select MenuCode from sys_menu where parentcode is null or parentcode='' and isenable=1)", Cp.SQL)
                .AndWhere("IsEnable", "1"));
            // Third level: enabled rows two steps below the top level. They appear only under a
            // second-level node that was itself placed.
            List<dynamic> thirdMenus = service.GetDynamicList(ParamQuery.Instance().Select("MenuCode,ParentCode,MenuName,Url")
                .AndWhere("", "parentcode in (select MenuCode from sys_menu where parentcode in (select MenuCode from sys_menu where parentcode is null or parentcode='' and isenable=1))", Cp.SQL)
                .AndWhere("IsEnable", "1"));

            // One counter is shared by all three levels, so generated names are unique within one
            // response and numbered in traversal order. For example, a root with Url "#" becomes
            // name0, and its first child whose Url ends in "/" becomes name1.
            int nameIndex = 0;
            foreach (dynamic item in rootMenus)
            {
                dict1 = new Dictionary<string, object>();
                string name = "";
                // The route name is the last segment of Url. For example, "/sys/user" splits into
                // "", "sys" and "user", which gives the name "user" and the path prefix +
                // "/sys/user".
                dynamic urlParts = item.Url.ToString().Split('/');
                name = urlParts[urlParts.Length - 1];
                // An empty last segment (Url empty or ending in "/") or a bare "#" gives no usable
                // name. A generated name replaces it and also forms the path in place of the raw
                // Url.
                if (name == "" || name == "#")
                {
                    name = "name" + (nameIndex++).ToString();
                    dict1.Add("path", Url + "/" + name);
                }
                else
                {
                    dict1.Add("path", Url + item.Url);
                }
                dict1.Add("name", name);
                // Every database node shares this component and the same meta flags: icon,
                // noColumn true and target "_blank". Only title and MenuCode vary between nodes.
                dict1.Add("component", "@/views/Github/GithubExternalLink/index");
                dict = new Dictionary<string, object>();
                dict.Add("title", item.MenuName);
                dict.Add("MenuCode", item.MenuCode);
                dict.Add("icon", "external-link-line");
                dict.Add("noColumn", true);
                dict.Add("target", "_blank");
                dict1.Add("meta", dict);

                // This list is added even when it is empty, so every top-level node has a children
                // key.
                List<Dictionary<string, object>> children = new List<Dictionary<string, object>>();
                foreach (dynamic child in secondMenus)
                {
                    // For each root, all second-level rows are scanned, so children keep the order
                    // in which the second query returned them.
                    if (item.MenuCode == child.ParentCode)
                    {
                        Dictionary<string, object> childDict = new Dictionary<string, object>();
                        string childName = "";
                        dynamic childUrlParts = child.Url.ToString().Split('/');
                        childName = childUrlParts[childUrlParts.Length - 1];
                        if (childName == "" || childName == "#")
                        {
                            childName = "name" + (nameIndex++).ToString();
                            childDict.Add("path", Url + "/" + childName);
                        }
                        else
                        {
                            childDict.Add("path", Url + child.Url);
                        }
                        childDict.Add("name", childName);
                        childDict.Add("component", "@/views/Github/GithubExternalLink/index");
                        Dictionary<string, object> childMeta = new Dictionary<string, object>();
                        childMeta.Add("title", child.MenuName);
                        childMeta.Add("MenuCode", child.MenuCode);
                        childMeta.Add("icon", "external-link-line");
                        childMeta.Add("noColumn", true);
                        childMeta.Add("target", "_blank");
                        childDict.Add("meta", childMeta);

                        // Every placed second-level node also gets a children list, possibly
                        // empty. Third-level nodes get no children key at all.
                        List<Dictionary<string, object>> grandChildren = new List<Dictionary<string, object>>();
                        foreach (dynamic grandChild in thirdMenus)
                        {
                            if (child.MenuCode == grandChild.ParentCode)
                            {
                                Dictionary<string, object> grandChildDict = new Dictionary<string, object>();
                                string grandChildName = "";
                                dynamic grandChildUrlParts = grandChild.Url.ToString().Split('/');
                                grandChildName = grandChildUrlParts[grandChildUrlParts.Length - 1];
                                if (grandChildName == "" || grandChildName == "#")
                                {
                                    grandChildName = "name" + (nameIndex++).ToString();
                                    grandChildDict.Add("path", Url + "/" + grandChildName);
                                }
                                else
                                {
                                    grandChildDict.Add("path", Url + grandChild.Url);
                                }
                                grandChildDict.Add("name", grandChildName);
                                grandChildDict.Add("component", "@/views/Github/GithubExternalLink/index");
                                Dictionary<string, object> grandChildMeta = new Dictionary<string, object>();
                                grandChildMeta.Add("title", grandChild.MenuName);
                                grandChildMeta.Add("MenuCode", grandChild.MenuCode);
                                grandChildMeta.Add("icon", "external-link-line");
                                grandChildMeta.Add("noColumn", true);
                                grandChildMeta.Add("target", "_blank");
                                grandChildDict.Add("meta", grandChildMeta);
                                grandChildren.Add(grandChildDict);
                            }
                        }
                        childDict.Add("children", grandChildren);
                        children.Add(childDict);
                    }
                }
                dict1.Add("children", children);
                result.Add(dict1);
            }
            // Sends the whole list, Root first and then the database nodes, as one serialized
            // string with a success message.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }

        /// <summary>
        /// Returns a fully hard-coded menu without querying the database: the same Root node as
        /// GetMenyList, followed by a single external-link section with one child.
        /// </summary>
        public void GetMenyListTest(HttpContext context)
        {
            var request = context.Request;
            // 在这边加入构造菜单的代码, 最后将菜单数组 result 响应给前端即可
            List<Dictionary<string, Object>> result = new List<Dictionary<string, Object>>(); //最后返回
            List<Dictionary<string, Object>> menuData1 = new List<Dictionary<string, Object>>();
            Dictionary<string, Object> dict1 = new Dictionary<string, Object>();
            Dictionary<string,Object> dict = new Dictionary<string, Object>();
            dict.Add("title", "首页2");
            dict.Add("icon", "home-2-line");
            dict.Add("breadcrumbHidden", true);
            dict1.Add("path", "/");
            dict1.Add("name", "Root");
            dict1.Add("component", "Layout");
            dict1.Add("meta", dict);
            Dictionary<string, object> childrenDict1 = new Dictionary<string, object>();
            childrenDict1.Add("path", "index");
            childrenDict1.Add("name", "Index");
            childrenDict1.Add("component", "@/views/index");
            dict = new Dictionary<string, object>(); 
            dict.Add("title", "首页2");
            dict.Add("icon", "home-2-line");
            dict.Add("noClosable", true);
            childrenDict1.Add("meta",dict);
            menuData1.Add(childrenDict1);
            childrenDict1 = new Dictionary<string, object>();
            childrenDict1.Add("path","dashboard");
            childrenDict1.Add("name", "Dashboard");
            childrenDict1.Add("component", "@/views/index/dashboard");
            dict = new Dictionary<string, object>();
            dict.Add("title", "看板");
            dict.Add("icon", "dashboard-line");
            childrenDict1.Add("meta", dict);
            menuData1.Add(childrenDict1);
            childrenDict1 = new Dictionary<string, object>();
            childrenDict1.Add("path", "workbench");
            childrenDict1.Add("name", "Workbench");
            childrenDict1.Add("component", "@/views/index/workbench");
            dict = new Dictionary<string, object>();
            dict.Add("title", "工作台");
            dict.Add("icon", "settings-6-line");
            dict.Add("dot", true);
            childrenDict1.Add("meta", dict);
            menuData1.Add(childrenDict1);
            dict1.Add("children", menuData1);
            result.Add(dict1);
            // A fresh list and fresh dictionaries are needed for the second top-level node,
            // because result already holds the Root objects.
            menuData1 = new List<Dictionary<string, object>>();
            dict1 = new Dictionary<string, object>();
            dict = new Dictionary<string, object>();
            dict.Add("title", "外链");
            dict.Add("icon", "external-link-line");
            // guard, breadcrumbHidden and noColumn are stored here as strings, whereas the child
            // meta below uses a boolean noColumn.
            dict.Add("guard", "['Admin']");
            dict.Add("target", "_blank");
            dict.Add("breadcrumbHidden", "true");
            dict.Add("noColumn", "true");
            dict1.Add("path", "//github.com/example-user/example-repo?utm_source=gold_browser_extension");
            dict1.Add("name", "Github");
            dict1.Add("component", "Layout");
            dict1.Add("meta", dict);
            childrenDict1 = new Dictionary<string, object>();
            // This child path is fixed and ends in "#". GetMenyList would replace such an entry
            // with a generated name.
            childrenDict1.Add("path", "//menus.example:90/#");
            childrenDict1.Add("name", "GithubExternalLink");
            childrenDict1.Add("component", "@/views/Github/GithubExternalLink/index");
            dict = new Dictionary<string, object>();
            dict.Add("title", "外链");
            dict.Add("icon", "external-link-line");
            dict.Add("noColumn", true);
            dict.Add("target", "_blank");
            childrenDict1.Add("meta", dict);
            menuData1.Add(childrenDict1);
            dict1.Add("children", menuData1);
            result.Add(dict1);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }
        /// <summary>
        /// Constant false. Under the ASP.NET handler convention, where this property is read, false
        /// means an instance is not reused across requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
