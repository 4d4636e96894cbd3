<?xml version="1.0" encoding="utf-8"?>
<!-- The NanoBot: a node tree (Translation "x y z", Rotation quaternion "x y z w") and its drive
     joints. The body, a sphere, is turned half a turn about Y; its beam runs along its -Z. -->
<ComplexObject>
  <Node Name="Nanobot">
    <Node Name="Body" Actor="Body" Rotation="0 1 0 0" Mass="500" Radius="1" LinearDamping="1" AngularDamping="4">
      <Node Name="Wheel_Left" Actor="Wheel_Left" Translation="-0.8 -0.5 0" />
      <Node Name="Wheel_Right" Actor="Wheel_Right" Translation="0.8 -0.5 0" />
      <Node Name="Helix1" Actor="Helix1" Translation="0 0 -0.7" Rotation="0 1 0 0" />
      <Node Name="Helix2" Actor="Helix2" Translation="0 0 0.7" />
    </Node>
  </Node>
  <Drive Name="ForwardHelix" Actor="Helix1" />
  <Drive Name="RearHelix" Actor="Helix2" />
</ComplexObject>
