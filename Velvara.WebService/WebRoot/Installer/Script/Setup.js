// 安装向导: 按步骤请求 Setup.ashx, 显示返回的 JSON, 并携带各步填写的值
(function ($) {
    var steps = ['Index', 'License', 'CheckRun', 'Connect', 'SelectDB', 'CreateUser'];
    var step = 0, values = {};

    function show(json) {
        $('#Title').html(json.Title || '');
        $('#Desc').html(json.Desc || '').css('min-height', json.Height || '');
        $('#Info').html(json.Info || '');
        $('#Msg').html(json.Msg || '');
        $('#Button').html(json.Button || '');
        if (json.DBList) $('#nlist').html(json.DBList);
        $('#Previous').click(function () { load(step - 1); });
        $('#Next').click(next);
        $('#close').click(function () { location.href = '../Admin.ashx'; });
        $('#chkAgree').click(function () { $('#Next').prop('disabled', !this.checked); });
        if (steps[step] == 'CheckRun') $('#Next').prop('disabled', json.State != 0);
        $('input[name=selDB]').click(function () {
            $('#nlist').html(this.value == '1' ? json.DBNew : json.DBList);
        });
    }

    function load(i) {
        step = i;
        $.post('Script/Setup.ashx?Action=' + steps[i], values, show, 'json');
    }

    function next() {
        var s = steps[step];
        if (s == 'Connect') {
            values.dbhost = $('#dbhost').val();
            values.dbuser = $('#dbuser').val();
            values.dbpass = $('#dbpass').val();
        }
        if (s == 'SelectDB') {
            var isNew = $('input[name=selDB]:checked').val() == '1';
            values.dbname = isNew ? $('#dbnew').val() : $('#dblist').val();
            values.NewDB = isNew ? 'Yes' : 'No';
            $.post('Script/Setup.ashx?Action=Import', values, function (json) {
                if (json.State == 0) load(step + 1); else $('#Msg').html(json.Msg);
            }, 'json');
            return;
        }
        if (s == 'CreateUser') {
            if ($('#userpass').val() != $('#userpass2').val()) {
                $('#ErrShow').html('两次输入的密码不一致!');
                return;
            }
            values.loginname = $('#loginname').val();
            values.username = $('#username').val();
            values.userpass = $('#userpass').val();
            values.email = $('#email').val();
            $.post('Script/Setup.ashx?Action=End', values, function (json) {
                if (json.State == 0) show(json); else $('#Msg').html(json.Msg);
            }, 'json');
            return;
        }
        load(step + 1);
    }

    $(function () { load(0); });
})(jQuery);
