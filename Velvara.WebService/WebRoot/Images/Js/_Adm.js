// VelvaraComic 控制面板: 登录, 框架, 以及各模块 $.Run(模块, 操作, ...) 的请求
(function ($) {
    var Modules = { 1: 'Index', 2: 'Config', 3: 'Note', 4: 'Category', 5: 'Comic', 6: 'Volume', 7: 'Chapter', 9: 'Link', 10: 'Link' };
    var Titles = { 3: '公告管理', 4: '分类管理', 5: '漫画管理', 6: '分卷管理', 7: '章节管理', 9: '友情链接', 10: '友情链接' };
    var Actions = { 1: 'Add', 2: 'Edit', 3: 'Del' };
    var Extra = { 2: { 1: 'Clear' }, 4: { 4: 'Make' }, 5: { 4: 'Accept', 5: 'Canel', 6: 'Top', 7: 'Down', 8: 'Make' }, 6: { 4: 'UploadFile' }, 7: { 1: 'Edit', 2: 'Del' }, 9: { 4: 'Accept', 5: 'Canel' } };

    function post(data, fn) {
        $.post('Admin.ashx', data, function (text) {
            if (text == '0' && data.Module != 'IsLogin') {
                // 未登录时各模块只返回 "0"
                $.post('Admin.ashx', { Module: 'IsLogin' }, function (state) {
                    if (state == '1') fn(text); else ShowLogin();
                });
                return;
            }
            fn(text);
        }, 'text');
    }

    function upload(data, files, fn) {
        var form = new FormData();
        $.each(files, function (i, file) { form.append('file' + i, file); });
        $.ajax({ url: 'Service.ashx?' + $.param($.extend({ Action: 'FileUpload' }, data)), type: 'POST', data: form,
            processData: false, contentType: false, dataType: 'text', success: fn });
    }

    function ShowLogin() {
        $('body').html('<div id="Login"></div>');
        post({ Module: 'Login' }, function (html) {
            $('#Login').html(html);
            $('#ValiCode').click(function () { this.src = 'Service.ashx?Action=ValiCode&t=' + new Date().getTime(); });
            $('#btnLogin').click(function () {
                post({ Module: 'Login', Action: 'Check', username: $('#username').val(), password: $('#password').val(), code: $('#code').val() }, function (state) {
                    if (state == '0') ShowMain();
                    else $('#ErrShow').html(state == '1' ? '验证码错误!' : '用户名或密码错误!');
                });
            });
        });
    }

    function ShowMain() {
        $('body').html('<div id="Head"></div><div id="Menu"></div><div id="Main"></div>');
        post({ Module: 'Head' }, function (html) { $('#Head').html(html); });
        post({ Module: 'Menu' }, function (html) { $('#Menu').html(html); });
        post({ Module: 'Main' }, function (html) { $('#Main').html(html); $.Run(1); });
    }

    // 上传出错时, 返回的信息以标记开头
    function Mark(text) { return text.replace('#JN&UF*#$Y@&*#', ''); }

    // 处理结果: "1"/"True" 成功, 其余为错误信息
    function Done(text, back) {
        var ok = text == '1' || text == 'True';
        var msg = ok ? '操作成功!' : (text == '0' || text == 'False' ? '操作失败!' : text);
        if (ok && back) { back(); }
        setTimeout(function () { $('#ErrShow,#ShowMsg').html(msg); }, ok && back ? 500 : 0);
    }

    // 表单字段: 请求名 -> 元素 id
    var Fields = {
        2: { SiteTitle: 'title', SiteUrl: 'url', KeyWords: 'keywords', Description: 'description', BottomDesc: 'bottomdesc', CopyRight: 'copyright', Theme: 'theme', Locale: 'locale', Ext: 'ext', SaveFace: 'saveface', LoginName: 'loginname', UserName: 'username', Email: 'email', LoginPass: 'loginpass' },
        3: { Title: 'title', Content: 'Content' },
        4: { Name: 'name', Save: 'save', Key: 'key', Des: 'des' },
        5: { ComicName: 'comicname', CategoryID: 'categoryid', Author: 'author', OtherName: 'othername', State: 'state', Tag: 'tag', Intro: 'intro', Language: 'language', Color: 'color' },
        6: { VolumeName: 'volumename', OrderID: 'orderid' },
        7: { OrderID: 'orderid' },
        9: { LinkName: 'linkname', LinkUrl: 'linkurl' }
    };

    function Form(m, data) {
        $.each(Fields[m == 10 ? 9 : m], function (name, id) { data[name] = $('#' + id).val(); });
        if (m == 3) {
            data.IsTop = $('#istop').prop('checked') ? '1' : '0';
            data.Url = $('#isurl').prop('checked') ? $('#url').val() : '';
        }
        return data;
    }

    // 绑定表单提交; 封面和章节图片先上传, 再提交保存的路径
    function Bind(m, data, back) {
        // 缺少必填项时返回的是表单, 以它替换当前面板
        function Reply(text) { if (text.charAt(0) == '<') { $('#CPanel').html(text); Bind(m, data, back); } else Done(text, back); }
        $('#isurl').click(function () { $('#url').toggle(this.checked); });
        $('#Submit').click(function () {
            var send = Form(m, $.extend({}, data));
            var file = $('#face,#photo').prop('files');
            if (m == 7) send.Mod = '1';
            if (file && file.length > 0) {
                var mod = m == 5 ? { Mod: 'Face' } : { Mod: 'ChapterEdit', VID: data.VID };
                upload(mod, file, function (path) {
                    if (path == '' || path == '101' || path == '102' || path == '202' || path.charAt(0) == '#') { $('#ErrShow').html(path == '202' ? '文件类型不在允许范围!' : '文件上传失败! ' + Mark(path)); return; }
                    send[m == 5 ? 'Face' : 'ImgPath'] = path;
                    post(send, Reply);
                });
            } else if (m == 5 && data.Action == 'Add') {
                $('#ErrShow').html('请选择漫画封面!');
            } else {
                post(send, Reply);
            }
        });
        $('#Start').click(function () {
            var files = $('#chapter').prop('files');
            if (!files || files.length == 0) { $('#progress').html('请选择图片!'); return; }
            upload({ Mod: 'Chapter', CID: data.CID, VID: data.ID }, files, function (text) { $('#progress').html(Mark(text)); });
        });
        $('#chapter').attr('multiple', 'multiple');
        $('#subConfig').click(function () {
            post(Form(2, { Module: 'Config', Action: 'Edit' }), function (text) { Done(text, null); });
        });
    }

    $.extend({
        Run: function (m, a, x, y, z) {
            a = a || 0;
            var data = { Module: Modules[m] };
            var act = (Extra[m] && Extra[m][a]) || (m == 7 ? null : Actions[a]);
            if (act) data.Action = act;
            var list;
            if (m == 6) { data.P = x; data.CID = y; data.ID = z; list = function () { $.Run(6, 0, x, y); }; }
            else if (m == 7) {
                if (a == 3) { $('#photoShow').attr('src', $('#img' + x).attr('src')); return; }
                data.P = x; data.VID = y; data.ID = z; list = function () { $.Run(7, 0, x, y); };
            }
            else if (a == 0) { data.P = x; }
            else { data.ID = x; data.P = y; list = function () { $.Run(m, 0, y); }; }
            if (m == 4 && a == 4) { data.makeC = '1'; data.makeV = '1'; }
            if (m == 2 && a == 1) list = null;
            post(data, function (text) {
                if (m == 1 || (m == 2 && !act)) {
                    var json = $.parseJSON(text);
                    $('#CTitle').html(json.Title);
                    $('#CPanel').html(json.Panel);
                    Bind(m, data, null);
                } else if (act == 'Add' || act == 'Edit' || act == 'UploadFile' || !act) {
                    $('#CTitle').html(Titles[m]);
                    $('#CPanel').html(text);
                    Bind(m, data, list);
                } else {
                    Done(text, list);
                }
            });
        },
        CloseMenu: function () { $('#Menu').toggle(); },
        Logout: function () { post({ Module: 'Login', Action: 'Logout' }, ShowLogin); }
    });

    $(function () {
        post({ Module: 'IsLogin' }, function (state) { if (state == '1') ShowMain(); else ShowLogin(); });
    });
})(jQuery);
